/*
 * Tests the window that turns HTML into print codes, against the program that the shared agent
 * fixture runs: generation from HTML, a restart that replaces the window, and a close that opens
 * no new one.
 */
using G.HttpServer.Ads;
using System;
using System.Configuration;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace G.HttpServer.Tests
{
    [Collection("agent")]
    public class AdsFormTests
    {
        [Fact]
        public void GeneratesTheCodeOfTheHtmlsTextOrThePagesError()
        {
            string code;
            Assert.True(AdsForm.BrowserHost.GeneratePosCode("<p>Total</p>", "{}", out code));
            Assert.Equal("546F74616C", code);
            // Tags are stripped before encoding: "<div><b>Tea</b> 3.00</div>" leaves "Tea 3.00",
            // eight UTF-8 bytes, so sixteen hex digits.
            Assert.True(AdsForm.BrowserHost.GeneratePosCode("<div><b>Tea</b> 3.00</div>", "{}", out code));
            Assert.Equal("54656120332E3030", code);
            // Text of only spaces trims to empty, so the page answers an error and code holds its
            // message.
            Assert.False(AdsForm.BrowserHost.GeneratePosCode("<p> </p>", "{}", out code));
            Assert.Equal("the HTML has no text", code);
        }

        [Fact]
        public void RestartOpensANewHiddenWindowThatAnswers()
        {
            var first = AdsForm.BrowserHost;
            first.Restart();
            string code = null;
            // The new window comes up asynchronously, so the test polls until BrowserHost is
            // another form that answers.
            Agent.Wait(() => AdsForm.BrowserHost != first && AdsForm.BrowserHost.GeneratePosCode("<p>A</p>", "{}", out code));
            Assert.Equal("41", code);
            Assert.True(first.IsDisposed);
            Assert.False((bool)AdsForm.BrowserHost.Invoke(new Func<bool>(() => AdsForm.BrowserHost.Visible)));
        }

        [Fact]
        public void CloseNotRestartOpensNoWindow()
        {
            var host = AdsForm.BrowserHost;
            var other = (AdsForm)host.Invoke(new Func<AdsForm>(() =>
            {
                var form = new AdsForm(ConfigurationManager.AppSettings["posCodeUrl"]);
                form.Show();
                return form;
            }));
            other.Invoke(new MethodInvoker(other.CloseNotRestart));
            // The close is asynchronous, so the checks wait half a second for it.
            Thread.Sleep(500);
            Assert.True(other.IsDisposed);
            Assert.Same(host, AdsForm.BrowserHost);
        }
    }
}

/*
 * Checks the server as a whole: start and stop, the CORS preflight, the /about report and the
 * error codes. The port-release check reads this test process's own open descriptors under /proc,
 * so it relies on the server running inside the test process. It uses Linux tools (sh, readlink,
 * ip) and the /proc and /sys trees.
 */
using G.HttpServer.Ads;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace G.HttpServer.Tests
{
    [Collection("agent")]
    public class ServerTests
    {
        private static string[] OpenFiles()
        {
            // The shell expands the fd glob, and readlink prints each open descriptor's target on
            // its own line.
            return Agent.Run("sh", "-c \"readlink /proc/" + Process.GetCurrentProcess().Id + "/fd/*\"").Split('\n');
        }

        [Fact]
        public void StartServesThePortWithTheWindowHiddenAndStopClosesPortsAndServer()
        {
            Assert.Equal(0, (int)Agent.Call("GET", "/about")["retCode"]);
            // Visible is read through Invoke so the property is queried on the thread that owns
            // BrowserHost.
            Assert.False((bool)AdsForm.BrowserHost.Invoke(new Func<bool>(() => AdsForm.BrowserHost.Visible)));
            using (var display = new SerialCable())
            {
                Assert.Equal(0, Agent.Post("/vfd/check", "comm", new { address = display.Port }));
                // The cable's port path may be a link, so readlink -f resolves it to the device
                // path that shows up among the open descriptors.
                string pty = Agent.Run("readlink", "-f " + display.Port).Trim();
                Assert.Contains(pty, OpenFiles());
                try
                {
                    // Stop must release the serial port opened by the check as well as the
                    // listener; the finally restarts the server so later tests in the collection
                    // still reach it.
                    BRIVIRIOWebServer.Current.Stop();
                    Assert.DoesNotContain(pty, OpenFiles());
                    Assert.Throws<WebException>(() => Agent.Call("GET", "/about"));
                }
                finally
                {
                    BRIVIRIOWebServer.Current.Start();
                }
            }
        }

        [Fact]
        public void OptionsAllowsTheFrontEndOnAnyPath()
        {
            var request = WebRequest.Create("http://localhost:" + Agent.Port + "/any/path");
            request.Method = "OPTIONS";
            // The preflight asks for the type and info headers the endpoints read, and the server
            // must echo them back.
            request.Headers["Access-Control-Request-Headers"] = "type,info";
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal("type,info", response.Headers["Access-Control-Allow-Headers"]);
                Assert.Equal("*", response.Headers["Access-Control-Allow-Origin"]);
            }
        }

        [Fact]
        public void AboutNamesTheEnabledAdapter()
        {
            // The adapter that has an IPv4 address: "2: eth0    inet 10.0.0.2/24 ...".
            var adapter = Agent.Run("ip", "-4 -o addr show scope global").Split(new[] { ' ', '/' }, StringSplitOptions.RemoveEmptyEntries);
            // Turns a sysfs address such as "0a:1b:2c:3d:4e:5f" into "0A1B2C3D4E5F".
            Func<string, string> mac = name => File.ReadAllText("/sys/class/net/" + name + "/address").Trim().Replace(":", "").ToUpper();
            var about = Agent.Call("GET", "/about");
            Assert.Equal(0, (int)about["retCode"]);
            // Splitting the one-line output on spaces and slashes puts the adapter name at index 1
            // and its IPv4 address at index 3.
            Assert.Equal(mac(adapter[1]), (string)about["ads_id"]);
            Assert.Equal("http://" + adapter[3] + ":" + Agent.Port, (string)about["url"]);
            // adapterIds must list every adapter but loopback; both sides are sorted so their
            // order doesn't matter.
            var adapters = Directory.GetDirectories("/sys/class/net").Select(Path.GetFileName).Where(name => name != "lo");
            Assert.Equal(adapters.Select(mac).OrderBy(m => m), about["adapterIds"].Select(id => (string)id).OrderBy(m => m));
        }

        [Fact]
        public void UnknownRouteAnswers404AndAFailingRequest500()
        {
            // A GET to /vfd/print, a path the other tests only POST to, answers retCode 404.
            Assert.Equal(404, (int)Agent.Call("GET", "/vfd/print")["retCode"]);
            // An info header that isn't JSON makes the request fail, and Post returns 500.
            Assert.Equal(500, Agent.Post("/vfd/print", "comm", "not json", "text"));
        }
    }
}

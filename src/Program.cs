using G.HttpServer.Ads;
using System;
using System.Configuration;
using System.Windows.Forms;

namespace G.HttpServer
{
    static class Program
    {
        /// <summary>
        /// Starts the server and the window of the print-code page; stops the server when the
        /// message loop ends.
        /// </summary>
        [STAThread]
        static void Main()
        {
            BRIVIRIOWebServer.Current.Start();
            AdsForm.BrowserHost = new AdsForm(ConfigurationManager.AppSettings["posCodeUrl"]);
            AdsForm.BrowserHost.Show();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                Exit();
            };
            // The loop is bound to no window, as AdsForm opens a new one after an abnormal close.
            Application.Run();
            BRIVIRIOWebServer.Current.Stop();
        }

        /// <summary>
        /// Ctrl+C: closes the window without a restart and ends the loop, so that Main goes on to
        /// stop the server.
        /// </summary>
        static void Exit()
        {
            AdsForm.BrowserHost.BeginInvoke(new MethodInvoker(() =>
            {
                AdsForm.BrowserHost.CloseNotRestart();
                Application.ExitThread();
            }));
        }
    }
}

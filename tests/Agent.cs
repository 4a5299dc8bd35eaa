using G.HttpServer;
using G.HttpServer.Ads;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace G.HttpServer.Tests
{
    [CollectionDefinition("agent")]
    public class AgentCollection : ICollectionFixture<Agent>
    {
    }

    /// <summary>
    /// The program, started as its Main starts it and ended as Ctrl+C ends it, and calls to it as
    /// the front end makes them.
    /// </summary>
    public class Agent : IDisposable
    {
        public static int Port = int.Parse(ConfigurationManager.AppSettings["httpPort"]);
        public static string Devices = Environment.GetEnvironmentVariable("POS_DEVICES");
        private static Assembly _program = typeof(BRIVIRIOWebServer).Assembly;
        private Thread _main = new Thread(() => _program.EntryPoint.Invoke(null, null)) { IsBackground = true };

        public Agent()
        {
            _main.SetApartmentState(ApartmentState.STA);
            _main.Start();
            string code;
            Wait(() => AdsForm.BrowserHost != null && AdsForm.BrowserHost.GeneratePosCode("<p>up</p>", "{}", out code));
        }

        public void Dispose()
        {
            _program.GetType("G.HttpServer.Program").GetMethod("Exit", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            Assert.True(_main.Join(10000));
        }

        public static void Wait(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(100);
            Assert.True(condition());
        }

        public static HttpWebResponse Request(string method, string path, string type = null, object info = null, string body = null)
        {
            var request = (HttpWebRequest)WebRequest.Create("http://localhost:" + Port + path);
            request.Method = method;
            if (type != null) request.Headers["type"] = type;
            if (info != null) request.Headers["info"] = info as string ?? JsonConvert.SerializeObject(info);
            if (method == "POST")
            {
                var bytes = Encoding.UTF8.GetBytes(body ?? "");
                request.ContentLength = bytes.Length;
                using (var stream = request.GetRequestStream()) stream.Write(bytes, 0, bytes.Length);
            }
            return (HttpWebResponse)request.GetResponse();
        }

        public static JObject Call(string method, string path, string type = null, object info = null, string body = null)
        {
            using (var response = Request(method, path, type, info, body))
            using (var reader = new StreamReader(response.GetResponseStream()))
                return JObject.Parse(reader.ReadToEnd());
        }

        /// <summary>The retCode of a POST; check routes want a body too.</summary>
        public static int Post(string path, string type, object info, string body = "check")
        {
            return (int)Call("POST", path, type, info, body)["retCode"];
        }

        /// <summary>What a command prints.</summary>
        public static string Run(string file, string arguments)
        {
            var process = Process.Start(new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true, UseShellExecute = false });
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }
}

/*
 * Runs the program's entry point on its own STA thread, waits until the page window answers, and
 * ends it through the Ctrl+C handler. Static helpers make HTTP calls with the type and info
 * headers, poll conditions and run commands. SerialCable lets a test act as a serial device, and
 * TcpPrinter captures what a printer connection sends.
 */
using G.HttpServer.Ads;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace G.HttpServer.Tests
{
    /// <summary>
    /// ICollectionFixture has xUnit create one Agent before the collection's first test and dispose
    /// it after the last.
    /// </summary>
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
        /// <summary>
        /// A background thread cannot keep the test process alive if Main does not return.
        /// </summary>
        private Thread _main = new Thread(() => _program.EntryPoint.Invoke(null, null)) { IsBackground = true };

        public Agent()
        {
            // The apartment must be set before Start; the window needs an STA thread.
            _main.SetApartmentState(ApartmentState.STA);
            _main.Start();
            string code;
            // Startup counts as done only once the window exists and turns a sample page into a
            // code.
            Wait(() => AdsForm.BrowserHost != null && AdsForm.BrowserHost.GeneratePosCode("<p>up</p>", "{}", out code));
        }

        public void Dispose()
        {
            // Exit is private, so it is found by reflection; it ends the message loop so that Main
            // stops the server and returns.
            _program.GetType("G.HttpServer.Program").GetMethod("Exit", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            Assert.True(_main.Join(10000));
        }

        public static void Wait(Func<bool> condition)
        {
            // Polls up to 100 times at 100 ms, about ten seconds, then asserts once more so a
            // condition still false fails the test.
            for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(100);
            Assert.True(condition());
        }

        /// <summary>info is sent as it is when a string, else as JSON.</summary>
        public static JObject Call(string method, string path, string type = null, object info = null, string body = "")
        {
            var request = (HttpWebRequest)WebRequest.Create("http://localhost:" + Port + path);
            request.Method = method;
            if (type != null) request.Headers["type"] = type;
            // A string is sent as it stands; anything else, such as an anonymous object, is
            // serialized to JSON.
            if (info != null) request.Headers["info"] = info as string ?? JsonConvert.SerializeObject(info);
            if (method == "POST")
            {
                var bytes = Encoding.UTF8.GetBytes(body);
                using (var stream = request.GetRequestStream()) stream.Write(bytes, 0, bytes.Length);
            }
            using (var response = request.GetResponse())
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

    /// <summary>The serial cable of the stand-ins: the program opens Port, the test is the device.</summary>
    sealed class SerialCable : IDisposable
    {
        private static int _next = 40;
        /// <summary>
        /// Interlocked.Increment gives each cable its own name, 41, 42 and so on, even from
        /// parallel threads.
        /// </summary>
        public string Port = "/dev/ttyUSB" + Interlocked.Increment(ref _next);
        private Process _socat;
        private FileStream _device;
        private volatile string _frame;

        public SerialCable()
        {
            string far = Path.GetTempPath() + "device-" + Path.GetFileName(Port);
            File.Delete(Port);
            // socat joins two raw pseudo-terminals: the program opens Port, and the test reads and
            // writes the far end.
            _socat = Process.Start("socat", "pty,link=" + Port + ",rawer pty,link=" + far + ",rawer");
            Agent.Wait(() => File.Exists(Port) && File.Exists(far));
            // A buffer size of 1 stops bytes from waiting in the FileStream's buffer.
            _device = new FileStream(far, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
        }

        /// <summary>The next count bytes that the device gets.</summary>
        public string Read(int count)
        {
            var bytes = new byte[count];
            var read = Task.Run(() =>
            {
                // Read may return fewer bytes than asked, so it loops until count bytes are in;
                // the 5 s wait fails the test when they don't come.
                for (int done = 0; done < count; ) done += _device.Read(bytes, done, count - done);
            });
            Assert.True(read.Wait(5000));
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>From now on the device sends frame over and over, as a scale does.</summary>
        public void Send(string frame)
        {
            // Only the first call starts the writer thread; later calls just swap the frame that
            // it repeats every 20 ms.
            if (_frame == null)
            {
                new Thread(() =>
                {
                    for (string sent; (sent = _frame) != null; Thread.Sleep(20)) _device.Write(Encoding.ASCII.GetBytes(sent), 0, sent.Length);
                }) { IsBackground = true }.Start();
            }
            _frame = frame;
            Thread.Sleep(100);
        }

        public void Dispose()
        {
            // A null frame ends the writer thread's loop.
            _frame = null;
            Agent.Run("kill", _socat.Id.ToString());
            _socat.WaitForExit();
        }
    }

    /// <summary>A printer on a loopback TCP port: a wifi printer, or a bluetooth one's stream.</summary>
    sealed class TcpPrinter : IDisposable
    {
        private TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

        public TcpPrinter()
        {
            _listener.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        /// <summary>What the next connection that sends anything sends.</summary>
        public Task<string> Receive()
        {
            return Task.Run(() =>
            {
                while (true)
                {
                    using (var client = _listener.AcceptTcpClient())
                    {
                        // ReadToEnd returns when the client closes; connections that send nothing,
                        // such as checks, are skipped.
                        string text = new StreamReader(client.GetStream()).ReadToEnd();
                        if (text.Length > 0) return text;
                    }
                }
            });
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}

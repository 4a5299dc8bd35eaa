using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace G.HttpServer.Tests
{
    /// <summary>The serial cable of the stand-ins: Port is the program's end, Device the far end.</summary>
    sealed class SerialCable : IDisposable
    {
        private static int _next = 40;
        public string Port;
        private Process _socat;
        private FileStream _device;
        private volatile string _frame;

        public SerialCable()
        {
            int n = Interlocked.Increment(ref _next);
            Port = "/dev/ttyUSB" + n;
            string far = Path.Combine(Path.GetTempPath(), "serial-device" + n);
            File.Delete(Port);
            _socat = Process.Start("socat", string.Format("pty,link={0},rawer pty,link={1},rawer", Port, far));
            Agent.Wait(() => File.Exists(Port) && File.Exists(far));
            _device = new FileStream(far, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
        }

        /// <summary>The next count bytes that the device gets, as text.</summary>
        public string Read(int count)
        {
            var bytes = new byte[count];
            var read = Task.Run(() =>
            {
                for (int done = 0; done < count; ) done += _device.Read(bytes, done, count - done);
            });
            Assert.True(read.Wait(5000));
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>From now on the device sends frame over and over, as a scale does.</summary>
        public void Send(string frame)
        {
            if (_frame == null)
            {
                new Thread(() =>
                {
                    while (_frame != null)
                    {
                        var bytes = Encoding.ASCII.GetBytes(_frame);
                        _device.Write(bytes, 0, bytes.Length);
                        Thread.Sleep(20);
                    }
                }) { IsBackground = true }.Start();
            }
            _frame = frame;
            Thread.Sleep(100);
        }

        public void Dispose()
        {
            _frame = null;
            Agent.Run("kill", _socat.Id.ToString());
            _socat.WaitForExit();
        }
    }

    /// <summary>A printer on a loopback TCP port, as a wifi printer or a bluetooth one's stream.</summary>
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

        /// <summary>What the next connection sends, as text.</summary>
        public Task<string> Receive()
        {
            return Task.Run(() =>
            {
                using (var client = _listener.AcceptTcpClient())
                using (var reader = new StreamReader(client.GetStream()))
                    return reader.ReadToEnd();
            });
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}

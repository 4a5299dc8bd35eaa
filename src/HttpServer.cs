using G.DeskCommon;
using System;
using System.Net;
using System.Threading;

namespace G.HttpServer
{
    /// <summary>
    /// Listens on a port of every address; its workers each take the next request and raise
    /// ProcessRequest with it.
    /// </summary>
    public class HttpServer
    {
        private HttpListener _listener = new HttpListener();
        private int _workers;

        public event Action<HttpListenerContext> ProcessRequest;

        public HttpServer(int workers)
        {
            _workers = workers;
        }

        public void Start(int port)
        {
            _listener.Prefixes.Add(string.Format("http://+:{0}/", port));
            _listener.Start();
            for (int i = 0; i < _workers; i++)
            {
                new Thread(Work) { IsBackground = true }.Start();
            }
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Work()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = _listener.GetContext();
                }
                catch (Exception)
                {
                    // Stop ends the wait with an exception.
                    continue;
                }
                try
                {
                    ProcessRequest?.Invoke(ctx);
                }
                catch (Exception ex)
                {
                    // The answer could not be sent, as when the client has gone.
                    Logger.Current.Error(ex.Message);
                }
            }
        }
    }
}

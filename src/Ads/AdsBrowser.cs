using G.DeskCore.CEF.EventArgs;
using Newtonsoft.Json.Linq;
using System;
using Xilium.CefGlue;

namespace G.HttpServer.Ads
{
    /// <summary>
    /// The Chromium browser of AdsBrowserCtl. Raises Created once the browser exists, and
    /// ProcessMessageReceived for each message from its renderer (argument 0: JSON).
    /// </summary>
    public class AdsBrowser
    {
        public event EventHandler Created;
        public event EventHandler<ProcessMessageEventArgs> ProcessMessageReceived;

        public CefBrowser CefBrowser { get; private set; }

        internal void Create(string startUrl)
        {
            CefBrowserHost.CreateBrowser(new Client(this), startUrl);
        }

        public void Close()
        {
            if (CefBrowser != null)
            {
                CefBrowser.GetHost().CloseBrowser(true);
            }
        }

        private class Client : CefClient
        {
            private AdsBrowser _owner;
            private LifeSpanHandler _lifeSpanHandler;

            public Client(AdsBrowser owner)
            {
                _owner = owner;
                _lifeSpanHandler = new LifeSpanHandler(owner);
            }

            protected override CefLifeSpanHandler GetLifeSpanHandler()
            {
                return _lifeSpanHandler;
            }

            protected override bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
            {
                _owner.ProcessMessageReceived?.Invoke(_owner, new ProcessMessageEventArgs
                {
                    Message = message.Name,
                    Args = JObject.Parse(message.Arguments.GetString(0))
                });
                return true;
            }
        }

        private class LifeSpanHandler : CefLifeSpanHandler
        {
            private AdsBrowser _owner;

            public LifeSpanHandler(AdsBrowser owner)
            {
                _owner = owner;
            }

            protected override void OnAfterCreated(CefBrowser browser)
            {
                _owner.CefBrowser = browser;
                _owner.Created?.Invoke(_owner, EventArgs.Empty);
            }
        }
    }
}

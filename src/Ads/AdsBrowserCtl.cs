using System;
using System.Windows.Forms;

namespace G.HttpServer.Ads
{
    /// <summary>
    /// The control that holds the browser; the browser opens StartUrl once the control is created.
    /// </summary>
    public class AdsBrowserCtl : Control
    {
        public string StartUrl { get; set; }

        public AdsBrowser WebBrowser { get; private set; } = new AdsBrowser();

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            WebBrowser.Create(StartUrl);
        }
    }
}

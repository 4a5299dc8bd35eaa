// Stand-in for Xilium.CefGlue, the binding of the Chromium Embedded Framework: no CefGlue package
// is served and no Chromium runs here. It holds only the members that AdsForm and AdsBrowser call.
// Its renderer stands in for the print-code page: it answers "AdsPrinter" [html, param, id] with
// "setGeneratedPrintCode", whose argument 0 is the JSON {printCode: the hex of the UTF-8 bytes of
// the HTML's text, id}, or {err, id} when the HTML has no text.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Xilium.CefGlue
{
    public enum CefProcessId { Browser, Renderer }

    public class CefListValue
    {
        private List<string> _values = new List<string>();

        public void SetString(int index, string value)
        {
            while (_values.Count <= index) _values.Add(null);
            _values[index] = value;
        }

        public string GetString(int index) { return _values[index]; }
    }

    public class CefProcessMessage
    {
        public string Name { get; private set; }
        public CefListValue Arguments { get; private set; }

        public static CefProcessMessage Create(string name)
        {
            return new CefProcessMessage { Name = name, Arguments = new CefListValue() };
        }
    }

    public abstract class CefLifeSpanHandler
    {
        protected internal virtual void OnAfterCreated(CefBrowser browser) { }
    }

    public abstract class CefClient
    {
        protected internal virtual CefLifeSpanHandler GetLifeSpanHandler() { return null; }

        protected internal virtual bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
        {
            return false;
        }
    }

    public class CefBrowserHost
    {
        private CefBrowser _browser;

        internal CefBrowserHost(CefBrowser browser) { _browser = browser; }

        /// <summary>Creates the browser; the client's life span handler hears of it on another thread.</summary>
        public static void CreateBrowser(CefClient client, string url)
        {
            var browser = new CefBrowser(client);
            Task.Run(() => client.GetLifeSpanHandler()?.OnAfterCreated(browser));
        }

        public void CloseBrowser(bool forceClose) { _browser.Closed = true; }
    }

    public class CefBrowser
    {
        private CefClient _client;
        internal bool Closed;

        internal CefBrowser(CefClient client) { _client = client; }

        public CefBrowserHost GetHost() { return new CefBrowserHost(this); }

        /// <summary>False once the browser is closed; the renderer answers on another thread.</summary>
        public bool SendProcessMessage(CefProcessId target, CefProcessMessage message)
        {
            if (Closed || target != CefProcessId.Renderer) return false;
            if (message.Name == "AdsPrinter")
            {
                Task.Run(() => _client.OnProcessMessageReceived(this, CefProcessId.Renderer, GeneratePrintCode(message.Arguments)));
            }
            return true;
        }

        private static CefProcessMessage GeneratePrintCode(CefListValue args)
        {
            string text = WebUtility.HtmlDecode(Regex.Replace(args.GetString(0), "<[^>]*>", "")).Trim();
            string id = args.GetString(2);
            var reply = CefProcessMessage.Create("setGeneratedPrintCode");
            reply.Arguments.SetString(0, text.Length == 0
                ? "{\"err\":\"the HTML has no text\",\"id\":\"" + id + "\"}"
                : "{\"printCode\":\"" + BitConverter.ToString(Encoding.UTF8.GetBytes(text)).Replace("-", "") + "\",\"id\":\"" + id + "\"}");
            return reply;
        }
    }
}

/*
 * Hosts a local HTTP API that routes each request, by exact path and method, to a shared
 * controller instance for the about info, card readers, printers, customer displays and scales.
 * Start builds the listener on the port read from the httpPort app setting and then attaches the
 * request handler. Stop closes the serial display, printer and scale connections before stopping
 * the listener. Stop uses the listener that Start assigns, so Start must run first. Each request
 * goes through _httpServer_ProcessRequest, which answers CORS preflight itself and dispatches the
 * rest. Any exception that escapes a controller is logged and answered with a JSON body whose
 * retCode is 500.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Configuration;
using G.HttpServer.Controller;
using G.DeskCommon;
using G.DeskCommon.Printer;
using G.DeskCommon.Scale;

namespace G.HttpServer
{
    public class BRIVIRIOWebServer
    {
        /// <summary>
        /// Shared instance; other code reaches the server through it rather than creating its own.
        /// </summary>
        public static BRIVIRIOWebServer Current = new BRIVIRIOWebServer();

        private HttpServer _httpServer;

        public void Start()
        {
            _httpServer = new HttpServer(10);
            // A missing httpPort setting makes ToString throw, and a non-numeric one makes
            // Convert.ToInt32 throw, so Start fails before the request handler is attached.
            _httpServer.Start(Convert.ToInt32(ConfigurationManager.AppSettings["httpPort"].ToString()));
            // Every request context arrives through this event, so all routing below runs from
            // here.
            _httpServer.ProcessRequest += new Action<HttpListenerContext>(_httpServer_ProcessRequest);
        }

        public void Stop()
        {
            // The serial device connections are closed first, and the listener is stopped last.
            CommDisplayOperation.CommSafeClose();
            CommPrinterOperation.CommSafeClose();
            CommScaleOperation.CommSafeClose();
            _httpServer.Stop();
        }

        /// <summary>
        /// Paths are compared exactly, so "/about/" or "/About" falls through to
        /// NotFoundController. The query string is not part of AbsolutePath, so "/about?x=1" still
        /// matches.
        /// </summary>
        private void _httpServer_ProcessRequest(HttpListenerContext ctx)
        {
            try
            {
                string method = ctx.Request.HttpMethod;
                //优化处理浏览器options请求
                if (method == "OPTIONS")
                {
                    // The requested headers are echoed back, so any header the browser asks about
                    // is allowed. The max age of 3628800 seconds lets the browser cache the
                    // preflight for 42 days.
                    string header = ctx.Request.Headers["Access-Control-Request-Headers"];
                    ctx.Response.Headers.Add("Access-Control-Allow-Methods", "HEAD, GET, POST, PUT, DELETE, OPTIONS");
                    ctx.Response.Headers.Add("Access-Control-Max-Age", "3628800");
                    ctx.Response.Headers.Add("Access-Control-Allow-Headers", header);
                    ctx.Response.Headers.Add("Access-Control-Allow-Origin", "*");
                    ctx.Response.StatusCode = 200;
                    // The preflight is closed here with no body and no controller involved.
                    ctx.Response.Close();
                    return;
                }

                // A known path with the wrong method, such as GET /printer/print, does not match
                // any branch and ends at NotFoundController.
                if (ctx.Request.Url.AbsolutePath == "/about" && method == "GET")
                {
                    AboutController.Current.Get(ctx);
                }
                else if (ctx.Request.Url.AbsolutePath == "/check" && method == "POST")
                {
                    ExternalDeviceController.Current.PostCheck(ctx);
                }

                else if (ctx.Request.Url.AbsolutePath == "/printer/find" && method == "POST")
                {
                    PrinterController.Current.PostFind(ctx);
                }
                else if (ctx.Request.Url.AbsolutePath == "/printer/print" && method == "POST")
                {
                    PrinterController.Current.PostPrint(ctx);
                }
                else if (ctx.Request.Url.AbsolutePath == "/printer/print/html" && method == "POST")
                {
                    PrinterController.Current.PostPrintHtml(ctx);
                }
                else if (ctx.Request.Url.AbsolutePath == "/printer/check" && method == "POST")
                {
                    PrinterController.Current.PostCheck(ctx);
                }

                else if (ctx.Request.Url.AbsolutePath == "/vfd/find" && method == "POST")
                {
                    DisplayController.Current.PostFind(ctx);
                }
                else if (ctx.Request.Url.AbsolutePath == "/vfd/print" && method == "POST")
                {
                    DisplayController.Current.PostPrint(ctx);
                }
                else if (ctx.Request.Url.AbsolutePath == "/vfd/check" && method == "POST")
                {
                    DisplayController.Current.PostCheck(ctx);
                }

                else if (ctx.Request.Url.AbsolutePath == "/scale/find" && method == "POST")
                {
                    ScaleController.Current.PostFind(ctx);
                }
                else if (ctx.Request.Url.AbsolutePath == "/scale/getWeight" && method == "POST")
                {
                    ScaleController.Current.PostGetWeight(ctx);
                }
                else if (ctx.Request.Url.AbsolutePath == "/scale/check" && method == "POST")
                {
                    ScaleController.Current.PostCheck(ctx);
                }
                else if (ctx.Request.Url.AbsolutePath == "/cardreader/find" && method == "POST")
                {
                    CardReaderController.Current.PostFind(ctx);
                }
                else if (ctx.Request.Url.AbsolutePath == "/cardreader/read" && method == "POST")
                {
                    CardReaderController.Current.PostRead(ctx);
                }
                else
                {
                    // Covers every path and method pair not listed above.
                    NotFoundController.Current.Error(ctx);
                }
            }
            catch (Exception ex)
            {
                // Logs the message, inner exception, stack trace and source in a single line
                // before the 500 reply.
                Logger.Current.Error(string.Format("Message:{0}===InnerException:{1}===StackTrace:{2}===source:{3}", ex.Message, ex.InnerException, ex.StackTrace, ex.Source));
                ApiController.Current.ResponseReturnError(ctx, 500);
            }
        }

    }
}

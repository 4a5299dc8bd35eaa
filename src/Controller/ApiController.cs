/*
 * Provides the shared base for the controllers. It writes JSON replies with an open CORS origin,
 * builds error replies that carry only a retCode, checks that the type and info headers and a body
 * are present, and runs work under a per-key lock with a timeout. The reply helpers close the
 * response, so a request must be answered only once.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using System.Net;
using Newtonsoft.Json;
using G.HttpServer.Model;
using G.DeskCommon.Printer.Protocol;
using G.DeskCommon.Printer.Driver;
using G.DeskCommon.Printer;
using G.DeskCommon.CardReader.Protocol;
using G.DeskCommon.CardReader;
using G.DeskCommon.Model;
using G.DeskCommon;

namespace G.HttpServer.Controller
{
    public class ApiController
    {

        public static ApiController Current = new ApiController();

        public void ResponseReturn(HttpListenerContext ctx, byte[] jsonResponse)
        {
            // Headers must be added before anything is written to the output stream, because
            // HttpListener sends them with the first bytes.
            ctx.Response.Headers.Add("Content-type", "application/json");
            ctx.Response.Headers.Add("Access-Control-Allow-Origin", "*");
            // The length is the byte count of the encoded body, so the client knows exactly where
            // the reply ends.
            ctx.Response.ContentLength64 = jsonResponse.Length;
            ctx.Response.OutputStream.Write(jsonResponse, 0, jsonResponse.Length);
            ctx.Response.Close();
        }

        public void ResponseReturnError(HttpListenerContext ctx, int retCode)
        {
            // For example, a retCode of 500 serializes to {"retCode":500}.
            ErrorModel errorModel = new ErrorModel { retCode = retCode };
            byte[] errorResponse = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(errorModel));
            ResponseReturn(ctx, errorResponse);
        }

        /// <summary>Answers ArgmentsError when the type or info header or the body is missing.</summary>
        protected bool HasArguments(HttpListenerContext ctx)
        {
            if (ctx.Request.Headers["type"] == null
                || ctx.Request.Headers["info"] == null
                || !ctx.Request.HasEntityBody)
            {
                ResponseReturnError(ctx, ApiStatusCode.ArgmentsError);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs operation holding the lock object of key in sync, waiting for it at most
        /// PrintTimeOut; ReadOrWriteFaild when it stays taken.
        /// </summary>
        protected int RunLocked(ConcurrentDictionary<string, object> sync, string key, Func<int> operation)
        {
            // GetOrAdd makes concurrent callers with the same key share one stored lock object.
            // Under a race the factory may run twice, but only one of the objects is kept.
            object lockObject = sync.GetOrAdd(key, k => new object());
            // A timeout answers with the printer status code ReadOrWriteFaild, whatever kind of
            // device the caller is handling.
            if (!Monitor.TryEnter(lockObject, CommonClass.PrintTimeOut))
            {
                return PrinterStatusCode.ReadOrWriteFaild;
            }
            try
            {
                return operation();
            }
            finally
            {
                // The lock is released even when the operation throws. The exception still reaches
                // the caller.
                Monitor.Exit(lockObject);
            }
        }
    }
}

/*
 * Handles HTTP requests for serial-connected customer displays: finding ports, writing text and
 * running a check. Each request names the device kind in a "type" header, and only "comm" is
 * served; any other value gets an ArgmentsError reply. Print and check read a JSON "info" header
 * for the port address and baud rate. They then take a per-address lock from the shared _sync map,
 * so two requests to the same port run one after the other while different ports proceed in
 * parallel. Results are serialized to JSON and written back through the ApiController response
 * helpers.
 */
using G.DeskCommon;
using G.DeskCommon.Model;
using G.DeskCommon.Printer;
using G.HttpServer.Model;
using Newtonsoft.Json;
using System.Net;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace G.HttpServer.Controller
{
    class DisplayController:ApiController
    {
        #region 静态变量

        /// <summary>
        /// 显示屏控制器--写入对象
        /// </summary>
        internal static DisplayController Current = new DisplayController();

        /// <summary>
        /// Maps each device address to the object used as its lock. Entries are added on first use
        /// and nothing here removes them, so each address seen keeps the same lock from then on.
        /// </summary>
        private static ConcurrentDictionary<string, object> _sync = new ConcurrentDictionary<string, object>();

        #endregion

        #region 构造

        /// <summary>
        /// 显示屏控制器
        /// </summary>
        public DisplayController() { }

        #endregion

        #region 方法

        /// <summary>
        /// 初始化线程对象
        /// </summary>
        private void InsertNewLockObject(string key)
        {
            // TryAdd keeps the first lock object when two requests add the same key at once.
            if (!_sync.ContainsKey(key))
            {
                _sync.TryAdd(key, new object());
            }
        }

        /// <summary>
        /// Lists the serial ports reported by CommDisplayOperation.FindDevices as display
        /// candidates. For example, two reported addresses give a data array of two entries, each
        /// with its address repeated in deviceInfo and a fixed baud rate of 2400.
        /// </summary>
        public void PostFind(HttpListenerContext ctx)
        {
            // A missing type header is rejected before anything else, because ToString below would
            // throw on the null header value.
            if (ctx.Request.Headers["type"] == null)
            {
                ResponseReturnError(ctx, ApiStatusCode.ArgmentsError);
                return;
            }
            var type = ctx.Request.Headers["type"].ToString();
            if (type == "comm")
            {
                var devices = new List<CommDisplayModel>() { };
                string[] addreeses;
                CommDisplayOperation.FindDevices(out addreeses);
                for (int i = 0; i < addreeses.Length; i++)
                {
                    devices.Add(new CommDisplayModel()
                    {
                        address = addreeses[i],
                        deviceInfo = new CommDisplayDeviceInfo()
                        {
                            address = addreeses[i],
                            boudRate = 2400
                        }
                    });
                }
                CommDisplayFindModel findModel = new CommDisplayFindModel();
                findModel.retCode = ApiStatusCode.Success;
                findModel.data = devices.ToArray();
                var buffer = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(findModel));
                ResponseReturn(ctx, buffer);
            }
            else
            {
                ResponseReturnError(ctx, ApiStatusCode.ArgmentsError);
            }
        }

        /// <summary>
        /// Sends the request body text to the display at the address given in the info header. The
        /// body is fully read first, then converted with CommonClass.StringToHex and passed with
        /// the baud rate to CommDisplayOperation.Print while the address lock is held.
        /// </summary>
        public void PostPrint(HttpListenerContext ctx)
        {
            // All three inputs are required: the device type, the JSON device info and a body
            // carrying the text to show.
            if (ctx.Request.Headers["type"] == null
                || ctx.Request.Headers["info"] == null
                || !ctx.Request.HasEntityBody)
            {
                ResponseReturnError(ctx, ApiStatusCode.ArgmentsError);
                return;
            }

            System.IO.Stream body = ctx.Request.InputStream;
            System.Text.Encoding encoding = ctx.Request.ContentEncoding;
            System.IO.StreamReader reader = new System.IO.StreamReader(body, encoding);
            // ContentEncoding decides how the body bytes become text, so the text sent to the
            // display depends on the charset the client declares.
            string s = reader.ReadToEnd();

            body.Close();
            reader.Close();

            var type = ctx.Request.Headers["type"].ToString();
            var infoString = ctx.Request.Headers["info"].ToString();
            if (type == "comm")
            {
                var info = Newtonsoft.Json.JsonConvert.DeserializeObject<CommDisplayDeviceInfo>(infoString);
                RetCodeModel retModel = new RetCodeModel();
                retModel.retCode = ApiStatusCode.Success;
                InsertNewLockObject(info.address);
                // Waits at most CommonClass.PrintTimeOut for another request on the same address
                // to finish. If the wait runs out, the device is not touched and the reply carries
                // ReadOrWriteFaild instead of Success.
                if (System.Threading.Monitor.TryEnter(_sync[info.address], CommonClass.PrintTimeOut))
                {
                    var ret = CommDisplayOperation.Print(info.address, info.boudRate, CommonClass.StringToHex(s));
                    if (ret != PrinterStatusCode.Success)
                    {
                        // The lock is released before replying so that a waiting request on this
                        // address can proceed; the failure code from Print is passed to the client
                        // unchanged.
                        System.Threading.Monitor.Exit(_sync[info.address]);
                        ResponseReturnError(ctx, ret);
                        return;
                    }
                    System.Threading.Monitor.Exit(_sync[info.address]);
                }
                else
                {
                    retModel.retCode = PrinterStatusCode.ReadOrWriteFaild;
                }
                // Reaching here means either Success after a completed write or ReadOrWriteFaild
                // after a lock timeout.
                var buffer = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(retModel));
                ResponseReturn(ctx, buffer);
            }
            else
            {
                ResponseReturnError(ctx, ApiStatusCode.ArgmentsError);
            }
        }

        /// <summary>
        /// Runs CommDisplayOperation.Check on the given address and baud rate under the same
        /// per-address lock as PostPrint, so a check never overlaps a write to that port. A body is
        /// required even though it is not read here.
        /// </summary>
        public void PostCheck(HttpListenerContext ctx)
        {
            if (ctx.Request.Headers["type"] == null
               || ctx.Request.Headers["info"] == null
               || !ctx.Request.HasEntityBody)
            {
                // Unlike PostPrint, missing inputs are answered by building the ErrorModel
                // directly instead of going through ResponseReturnError.
                ErrorModel error = new ErrorModel();
                error.retCode = ApiStatusCode.ArgmentsError;
                var buffer = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(error));
                ResponseReturn(ctx, buffer);
                return;
            }

            var type = ctx.Request.Headers["type"].ToString();
            var infoString = ctx.Request.Headers["info"].ToString();
            if (type == "comm")
            {
                var info = Newtonsoft.Json.JsonConvert.DeserializeObject<CommDisplayDeviceInfo>(infoString);
                RetCodeModel retModel = new RetCodeModel();
                retModel.retCode = ApiStatusCode.Success;
                InsertNewLockObject(info.address);
                if (System.Threading.Monitor.TryEnter(_sync[info.address], CommonClass.PrintTimeOut))
                {
                    var ret = CommDisplayOperation.Check(info.address, info.boudRate);
                    if (ret != PrinterStatusCode.Success)
                    {
                        System.Threading.Monitor.Exit(_sync[info.address]);
                        ResponseReturnError(ctx, ret);
                        return;
                    }
                    System.Threading.Monitor.Exit(_sync[info.address]);
                }
                else
                {
                    retModel.retCode = PrinterStatusCode.ReadOrWriteFaild;
                }
                var buffer = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(retModel));
                ResponseReturn(ctx, buffer);
            }
            else
            {
                ResponseReturnError(ctx, ApiStatusCode.ArgmentsError);
            }
        }

        #endregion

    }
}

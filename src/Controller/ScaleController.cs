using G.DeskCommon;
using G.DeskCommon.Model;
using G.DeskCommon.Printer;
using G.DeskCommon.Scale;
using G.HttpServer.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Text;

namespace G.HttpServer.Controller
{
    /// <summary>
    /// Serves scale routes as DisplayController serves the display's: only the "comm" type is
    /// handled, any other type answers ArgmentsError.
    /// </summary>
    class ScaleController : ApiController
    {
        internal static ScaleController Current = new ScaleController();

        /// <summary>One lock object per port address.</summary>
        private static ConcurrentDictionary<string, object> _sync = new ConcurrentDictionary<string, object>();

        public void PostFind(HttpListenerContext ctx)
        {
            if (ctx.Request.Headers["type"] != "comm")
            {
                ResponseReturnError(ctx, ApiStatusCode.ArgmentsError);
                return;
            }
            string[] addresses;
            CommScaleOperation.FindDevices(out addresses);
            var devices = addresses.Select(address => new CommScaleModel
            {
                address = address,
                deviceInfo = new CommScaleDeviceInfo { address = address, boudRate = 9600 }
            });
            var findModel = new CommScaleFindModel { retCode = ApiStatusCode.Success, data = devices.ToArray() };
            ResponseReturn(ctx, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(findModel)));
        }

        public void PostGetWeight(HttpListenerContext ctx)
        {
            if (ctx.Request.Headers["type"] == null || ctx.Request.Headers["info"] == null)
            {
                ResponseReturnError(ctx, ApiStatusCode.ArgmentsError);
                return;
            }
            string weight = null;
            var weightModel = new CommScaleWeightModel();
            weightModel.retCode = Execute(ctx, info => CommScaleOperation.GetWeight(info.address, info.boudRate, out weight));
            weightModel.data = new CommScaleWeightInfo { weight = weight };
            ResponseReturn(ctx, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(weightModel)));
        }

        public void PostCheck(HttpListenerContext ctx)
        {
            if (HasArguments(ctx))
            {
                ResponseReturnError(ctx, Execute(ctx, info => CommScaleOperation.Check(info.address, info.boudRate)));
            }
        }

        /// <summary>
        /// Runs operation on the scale of the info header, holding its port's lock; ArgmentsError
        /// for a type other than comm.
        /// </summary>
        private int Execute(HttpListenerContext ctx, Func<CommScaleDeviceInfo, int> operation)
        {
            if (ctx.Request.Headers["type"] != "comm")
            {
                return ApiStatusCode.ArgmentsError;
            }
            var info = JsonConvert.DeserializeObject<CommScaleDeviceInfo>(ctx.Request.Headers["info"]);
            return RunLocked(_sync, info.address, () => operation(info));
        }
    }
}

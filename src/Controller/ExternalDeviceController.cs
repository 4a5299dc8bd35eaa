/*
 * Routes device self-check requests to the controller for the kind of device named in the info
 * header. The headers and body are only checked for presence here, and the body is not read. The
 * chosen controller therefore still receives the full request and parses the headers again itself.
 */
using G.HttpServer.Model;
using Newtonsoft.Json;
using System.Net;
using System.Text;
using G.HttpServer;
using G.HttpServer.Controller;
using G.DeskCommon.Model;

namespace G.HttpServer.Controller
{
    class ExternalDeviceController : ApiController
    {
        /// <summary>
        /// 外部设备控制器
        /// </summary>
        internal static ExternalDeviceController Current = new ExternalDeviceController();

        /// <summary>
        /// 外部设备控制器
        /// </summary>
        public ExternalDeviceController() { }

        public void PostCheck(HttpListenerContext ctx)
        {
            if (ctx.Request.Headers["type"] == null
                || ctx.Request.Headers["info"] == null
                || !ctx.Request.HasEntityBody)
            {
                ErrorModel error = new ErrorModel();
                error.retCode = ApiStatusCode.ArgmentsError;
                var buffer = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(error));
                ResponseReturn(ctx, buffer);
                return;
            }

            var type = ctx.Request.Headers["type"].ToString();
            var infoString = ctx.Request.Headers["info"].ToString();

            // A literal null in the info header deserializes to null, and such requests go to the
            // printer check, the same as any unlisted device type.
            var info = JsonConvert.DeserializeObject<IExternalDeviceInfo>(infoString);
            if (info == null)
            {
                PrinterController.Current.PostCheck(ctx);
                return;
            }

            // Vfd displays, receipt and label printers, and scales each go to their own
            // controller's PostCheck.
            if (info.extDeviceType == ExternalDeviceType.Vfd)
            {
                DisplayController.Current.PostCheck(ctx);
            }
            else if(info.extDeviceType == ExternalDeviceType.ReceiptPrinter||
                info.extDeviceType==ExternalDeviceType.LabelPrinter)
            {
                PrinterController.Current.PostCheck(ctx); 
            }
            else if (info.extDeviceType == ExternalDeviceType.Scale)
            {
                ScaleController.Current.PostCheck(ctx);
            }
            else
            {
                // 默认使用打印机的自检程序
                PrinterController.Current.PostCheck(ctx);
            }
        }
    }
}

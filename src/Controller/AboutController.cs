/*
 * Answers GET /about with a JSON description of this service. It reports the network card MAC as
 * ads_id, a fixed version and name, a URL built from the current IP and the port the request
 * arrived on, and the MACs of all adapters. When no MAC is found, it answers only a retCode of
 * 200.
 */
using G.DeskCommon;
using G.DeskCommon.Model;
using G.HttpServer.Model;
using Newtonsoft.Json;
using System.Net;
using System.Text;

namespace G.HttpServer.Controller
{
    class AboutController : ApiController
    {
        internal static AboutController Current = new AboutController();
        public void Get(HttpListenerContext ctx)
        {
            string mac = OSDevice.GetNetCardMAC();
            if (string.IsNullOrEmpty(mac))
            {
                // This 200 is a literal and not ApiStatusCode.Success, so the client gets
                // {"retCode":200} with no other fields.
                ErrorModel errorModel = new ErrorModel { retCode = 200 };
                byte[] errorResponse = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(errorModel));
                ResponseReturn(ctx, errorResponse);
                return;
            }
            var aboutModel = new AboutModel 
            { 
                retCode=ApiStatusCode.Success, 
                version = "2.0",
                ads_id=mac,
                name = "MPJADS",
                url = "http://" + OSDevice.GetCurrentEnabledIP() + ":" + ctx.Request.LocalEndPoint.Port,
                adapterIds= OSDevice.GetAllNetCardMac()
            };
            byte[] jsonResponse = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(aboutModel));
            ResponseReturn(ctx,jsonResponse);
        }
    }
}

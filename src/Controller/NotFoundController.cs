/*
 * Answers requests that match no route with a JSON ErrorModel whose retCode is 404, using the
 * shared Current instance and the base response helper.
 */
using G.DeskCommon.Model;
using G.HttpServer.Model;
using Newtonsoft.Json;
using System.Net;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using G.HttpServer.Controller;

namespace G.HttpServer.Controller
{
    /// <summary>
    /// 404 控制器
    /// </summary>
    class NotFoundController:ApiController
    {
        #region 静态变量

        /// <summary>
        /// 404控制器--获取对象
        /// </summary>
        internal static NotFoundController Current = new NotFoundController();

        #endregion

        #region 构造

        /// <summary>
        /// 404 控制器
        /// </summary>
        public NotFoundController(){  }

        #endregion

        #region 方法

        /// <summary>
        /// The request is not inspected, so every unmatched method or path gets the same body.
        /// </summary>
        public void Error(HttpListenerContext ctx)
        {
            ErrorModel retModel = new ErrorModel();
            retModel.retCode = 404;
            var buffer = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(retModel));
            ResponseReturn(ctx, buffer);
        }

        #endregion
    }
}

/*
 * Every error reply is just this object, for example {"retCode":500}.
 */
namespace G.HttpServer.Model {
    public class ErrorModel {
        public int retCode { get; set; }
    }
}

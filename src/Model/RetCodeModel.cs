/*
 * Serves as the base for replies that carry a status code. CommScaleWeightModel adds a data block
 * to it.
 */
namespace G.HttpServer.Model
{
    public class RetCodeModel
    {
        public int retCode { get; set; }
    }
}

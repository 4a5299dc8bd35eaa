/*
 * Defines the /about reply. With Json.NET defaults the property names are the JSON keys as
 * written, for example ads_id and adapterIds.
 */
namespace G.HttpServer.Model
{
    public class AboutModel
    {
        public int retCode { get; set; }
        public string version { get; set; }
        public string ads_id { get; set; }
        public string name { get; set; }
        public string url { get; set; }
        public string[] adapterIds { get; set; }
    }
}

/*
 * Parsed from the find request's info header; only protocol is read.
 */
namespace G.HttpServer.Model
{
    public class CardReaderFindInfoModel
    {
        public string protocol { get; set; }
    }
}

/*
 * Builds the card-reader find reply: a retCode and one entry per reader found. Each entry's
 * deviceInfo holds a path and protocol that a client can send back as the info header for a read.
 */
using G.DeskCommon.CardReader.Protocol;

namespace G.HttpServer.Model
{
    public class PCSCCardReaderFindModel
    {
        public int retCode { get; set; }
        public PCSCCardReaderFindDataModel[] data { get; set; }
    }


    public class PCSCCardReaderFindDataModel : ICardReaderFindModel
    {
        /// <summary>
        /// This property has only a getter, so it is written to JSON but is never set from incoming
        /// JSON.
        /// </summary>
        public string type
        {
            get
            {
                return CardReaderType.PCSC;
            }
        }
        public string name { get; set; }
        public string productName { get; set; }
        public string manufacturer { get; set; }
        public PCSCCardReaderConncectModel deviceInfo { get; set; }
    }
}

/*
 * Describes a card reader connection as a path and a protocol, with type fixed to PCSC. The read
 * handler parses the info header into the derived class, which adds nothing, while the protocol
 * parser uses the base class.
 */
using G.DeskCommon.CardReader.Protocol;
namespace G.HttpServer.Model
{
    public class CardReaderConnectModel : ICardReaderConnectModel
    {
        public string type
        {
            get
            {
                return CardReaderType.PCSC;
            }
        }

        public string path { get; set; }
        public string protocol { get; set; }
    }

    public class PCSCCardReaderConncectModel : CardReaderConnectModel
    {

    }
}

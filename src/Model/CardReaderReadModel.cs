/*
 * Builds the card read reply: a retCode plus data.uid. The uid is empty when the lock wait times
 * out or the read throws.
 */
namespace G.HttpServer.Model
{
    public class CardReaderReadModel
    {
        public int retCode { get; set; }
        public CardReaderReadDataModel data { get; set; }
    }

    public class CardReaderReadDataModel
    {
        public string uid { get; set; }
    }
}

namespace G.DeskCommon.CardReader.Protocol
{
    /// <summary>The reader kinds that a request's type header names.</summary>
    public static class CardReaderType
    {
        public static string PCSC = "pcsc";
    }

    /// <summary>The card protocols that the info header names.</summary>
    public static class CardProtocolType
    {
        public static string ISO14443A = "ISO14443A";
    }

    /// <summary>A reader as /cardreader/find lists it.</summary>
    public interface ICardReaderFindModel
    {
    }

    /// <summary>What a read needs to reach a reader.</summary>
    public interface ICardReaderConnectModel
    {
    }
}

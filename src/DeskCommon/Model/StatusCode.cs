namespace G.DeskCommon.Model
{
    /// <summary>
    /// retCode of every answer.
    /// </summary>
    public static class ApiStatusCode
    {
        public const int Success = 0;
        public const int ArgmentsError = 400;
    }

    public static class PrinterStatusCode
    {
        public const int Success = 0;
        /// <summary>The device could not be opened or reached.</summary>
        public const int ConnectFaild = 510;
        /// <summary>Writing or reading the device failed, or it stayed busy past the timeout.</summary>
        public const int ReadOrWriteFaild = 511;
        /// <summary>A bluetooth printer refused the pin.</summary>
        public const int PairFaild = 512;
        public const int GeneratePosCodeFaild = 520;
        public const int GeneratePosCodePageCrashed = 521;
        /// <summary>The print-code page has no function to generate the code.</summary>
        public const int GeneratePosCodeNotFunction = 522;
    }

    public static class CardReaderStatusCode
    {
        public const int Success = 0;
        /// <summary>No reader, or no card on it.</summary>
        public const int ConnectFaild = 530;
        public const int ReadOrWriteFaild = 531;
    }
}

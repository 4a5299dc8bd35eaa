namespace G.DeskCommon.Printer.Protocol
{
    /// <summary>
    /// The printer connections that a request's type header names.
    /// </summary>
    public static class PrinterType
    {
        public static string Usb = "usb";
        public static string Bluetooth = "bluetooth";
        public static string Wifi = "wifi";
        public static string Comm = "comm";
        public static string Windows = "windows";
    }
}

/*
 * Finds USB printers by the device paths of their printer interface and writes raw bytes to one by
 * opening its path as a file. Print decodes hex first; Check writes no bytes, so only the open is
 * tested.
 */
using G.DeskCommon.Printer.Driver;
using System.IO;

namespace G.DeskCommon.Printer
{
    /// <summary>
    /// USB printers, written through the file of their device interface.
    /// </summary>
    public static class USBPrinterOperation
    {
        public static void FindDevices(out string[] fileNames)
        {
            fileNames = SetupApi.GetDevicePaths(SetupApi.GUID_DEVINTERFACE_USBPRINT);
        }

        public static int Print(string fileName, string hex)
        {
            return Write(fileName, CommonClass.HexToBytes(hex));
        }

        public static int Check(string fileName)
        {
            return Write(fileName, new byte[0]);
        }

        private static int Write(string fileName, byte[] bytes)
        {
            // FileMode.Open fails on a path that does not exist, and PrinterStream turns that into
            // ConnectFaild.
            return PrinterStream.Write(fileName, () => new FileStream(fileName, FileMode.Open, FileAccess.Write), bytes);
        }
    }
}

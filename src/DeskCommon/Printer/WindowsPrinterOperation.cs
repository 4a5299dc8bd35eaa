/*
 * Lists the printers installed in Windows and sends hex-decoded bytes to one by name, as a single
 * raw spooler document of one page. Check only opens and closes the printer, so it tests nothing
 * but the name.
 */
using G.DeskCommon.Model;
using G.DeskCommon.Printer.Driver;
using System;

namespace G.DeskCommon.Printer
{
    /// <summary>
    /// Printers installed in Windows, sent raw jobs through the spooler.
    /// </summary>
    public static class WindowsPrinterOperation
    {
        public static void FindDevices(out string[] names)
        {
            names = WinSpool.GetPrinterNames();
        }

        public static int Print(string name, string hex)
        {
            var bytes = CommonClass.HexToBytes(hex);
            IntPtr printer;
            if (!WinSpool.OpenPrinter(name, out printer, IntPtr.Zero))
            {
                return PrinterStatusCode.ConnectFaild;
            }
            int written = 0;
            var docInfo = new WinSpool.DOC_INFO_1 { pDocName = "POS", pDatatype = "RAW" };
            // The && chain stops at the first step that returns false and skips the rest; the
            // printer is still closed below in either case.
            bool done = WinSpool.StartDocPrinter(printer, 1, docInfo) > 0
                && WinSpool.StartPagePrinter(printer)
                && WinSpool.WritePrinter(printer, bytes, bytes.Length, out written)
                && WinSpool.EndPagePrinter(printer)
                && WinSpool.EndDocPrinter(printer);
            WinSpool.ClosePrinter(printer);
            // Success needs every step to succeed and WritePrinter to report all bytes written: 5
            // of 5 succeeds, while 4 of 5 gives ReadOrWriteFaild.
            return done && written == bytes.Length ? PrinterStatusCode.Success : PrinterStatusCode.ReadOrWriteFaild;
        }

        public static int Check(string name)
        {
            IntPtr printer;
            if (!WinSpool.OpenPrinter(name, out printer, IntPtr.Zero))
            {
                return PrinterStatusCode.ConnectFaild;
            }
            WinSpool.ClosePrinter(printer);
            return PrinterStatusCode.Success;
        }
    }
}

using System;
using System.Runtime.InteropServices;

namespace G.DeskCommon.Printer.Driver
{
    /// <summary>
    /// The Windows print spooler (winspool.drv).
    /// </summary>
    public static class WinSpool
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct PRINTER_INFO_4
        {
            public IntPtr pPrinterName;
            public IntPtr pServerName;
            public int Attributes;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class DOC_INFO_1
        {
            public string pDocName;
            public string pOutputFile;
            public string pDatatype;
        }

        [DllImport("winspool.drv", EntryPoint = "EnumPrintersA")]
        private static extern bool EnumPrinters(int flags, string name, int level, IntPtr printers, int size, out int needed, out int returned);

        [DllImport("winspool.drv", EntryPoint = "OpenPrinterA")]
        public static extern bool OpenPrinter(string printerName, out IntPtr printer, IntPtr defaults);

        [DllImport("winspool.drv")]
        public static extern bool ClosePrinter(IntPtr printer);

        [DllImport("winspool.drv", EntryPoint = "StartDocPrinterA")]
        public static extern int StartDocPrinter(IntPtr printer, int level, DOC_INFO_1 docInfo);

        [DllImport("winspool.drv")]
        public static extern bool EndDocPrinter(IntPtr printer);

        [DllImport("winspool.drv")]
        public static extern bool StartPagePrinter(IntPtr printer);

        [DllImport("winspool.drv")]
        public static extern bool EndPagePrinter(IntPtr printer);

        [DllImport("winspool.drv")]
        public static extern bool WritePrinter(IntPtr printer, byte[] bytes, int count, out int written);

        /// <summary>The names of the installed printers.</summary>
        public static string[] GetPrinterNames()
        {
            int flags = 0x6, needed, returned; // PRINTER_ENUM_LOCAL | PRINTER_ENUM_CONNECTIONS
            EnumPrinters(flags, null, 4, IntPtr.Zero, 0, out needed, out returned);
            IntPtr buffer = Marshal.AllocHGlobal(needed);
            try
            {
                if (!EnumPrinters(flags, null, 4, buffer, needed, out needed, out returned))
                {
                    return new string[0];
                }
                var names = new string[returned];
                int size = Marshal.SizeOf(typeof(PRINTER_INFO_4));
                for (int i = 0; i < returned; i++)
                {
                    var info = (PRINTER_INFO_4)Marshal.PtrToStructure(buffer + i * size, typeof(PRINTER_INFO_4));
                    names[i] = Marshal.PtrToStringAnsi(info.pPrinterName);
                }
                return names;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}

using Bluetooth;
using G.DeskCommon.Model;

namespace G.DeskCommon.Printer
{
    /// <summary>
    /// Bluetooth printers: paired by pin when not yet authenticated, then written through their
    /// serial stream.
    /// </summary>
    public static class BTPrinterOperation
    {
        public static BluetoothDevice[] FindDevices()
        {
            return BluetoothRadio.Discover();
        }

        public static int Print(string address, bool authenticated, string pin, string hex)
        {
            return Write(address, authenticated, pin, CommonClass.HexToBytes(hex));
        }

        public static int Check(string address, bool authenticated, string pin)
        {
            return Write(address, authenticated, pin, new byte[0]);
        }

        private static int Write(string address, bool authenticated, string pin, byte[] bytes)
        {
            if (!authenticated && !BluetoothRadio.Pair(address, pin))
            {
                return PrinterStatusCode.PairFaild;
            }
            return PrinterStream.Write(address, () => BluetoothRadio.Connect(address), bytes);
        }
    }
}

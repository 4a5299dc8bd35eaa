/*
 * Sends hex-decoded bytes to a network printer over a new TCP connection on each call, or connects
 * with no bytes as a check. PrinterStream does the connect and write and maps their failures to
 * status codes.
 */
using System;
using System.Net.Sockets;

namespace G.DeskCommon.Printer
{
    /// <summary>
    /// Network printers, reached over TCP.
    /// </summary>
    public static class WifiPrinterOperation
    {
        public static int Print(string address, int port, string hex)
        {
            return Write(address, port, CommonClass.HexToBytes(hex));
        }

        public static int Check(string address, int port)
        {
            return Write(address, port, new byte[0]);
        }

        private static int Write(string address, int port, byte[] bytes)
        {
            return PrinterStream.Write(address + ":" + port, () =>
            {
                var client = new TcpClient();
                // A connect that has not finished within 3000 ms is closed and thrown as a
                // timeout, so PrinterStream answers ConnectFaild at once.
                if (!client.ConnectAsync(address, port).Wait(3000))
                {
                    client.Close();
                    throw new TimeoutException("no answer");
                }
                return client.GetStream();
            }, bytes);
        }
    }
}

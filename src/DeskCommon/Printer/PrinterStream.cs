using G.DeskCommon.Model;
using System;
using System.IO;

namespace G.DeskCommon.Printer
{
    internal static class PrinterStream
    {
        /// <summary>
        /// Opens the printer's stream and writes the bytes (none for a check): ConnectFaild when
        /// it can't be opened, ReadOrWriteFaild when the write fails.
        /// </summary>
        public static int Write(string device, Func<Stream> open, byte[] bytes)
        {
            Stream stream;
            try
            {
                stream = open();
            }
            catch (Exception ex)
            {
                Logger.Current.Error(device + ": " + ex.Message);
                return PrinterStatusCode.ConnectFaild;
            }
            using (stream)
            {
                try
                {
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Flush();
                    return PrinterStatusCode.Success;
                }
                catch (Exception ex)
                {
                    Logger.Current.Error(device + ": " + ex.Message);
                    return PrinterStatusCode.ReadOrWriteFaild;
                }
            }
        }
    }
}

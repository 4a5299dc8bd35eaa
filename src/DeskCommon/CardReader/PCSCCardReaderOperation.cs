using G.DeskCommon.CardReader.Protocol;
using G.DeskCommon.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace G.DeskCommon.CardReader
{
    /// <summary>
    /// PC/SC card readers (winscard.dll).
    /// </summary>
    public static class PCSCCardReaderOperation
    {
        /// <summary>GET UID of a contactless card.</summary>
        private static byte[] GetUid = { 0xFF, 0xCA, 0x00, 0x00, 0x00 };

        [StructLayout(LayoutKind.Sequential)]
        private struct SCARD_IO_REQUEST
        {
            public int dwProtocol;
            public int cbPciLength;
        }

        [DllImport("winscard.dll")]
        private static extern int SCardEstablishContext(int scope, IntPtr reserved1, IntPtr reserved2, out IntPtr context);

        [DllImport("winscard.dll")]
        private static extern int SCardReleaseContext(IntPtr context);

        [DllImport("winscard.dll", EntryPoint = "SCardListReadersA")]
        private static extern int SCardListReaders(IntPtr context, string groups, byte[] readers, ref int size);

        [DllImport("winscard.dll", EntryPoint = "SCardConnectA")]
        private static extern int SCardConnect(IntPtr context, string reader, int shareMode, int preferredProtocols, out IntPtr card, out int activeProtocol);

        [DllImport("winscard.dll")]
        private static extern int SCardDisconnect(IntPtr card, int disposition);

        [DllImport("winscard.dll")]
        private static extern int SCardTransmit(IntPtr card, ref SCARD_IO_REQUEST sendPci, byte[] send, int sendLength, IntPtr recvPci, byte[] recv, ref int recvLength);

        /// <summary>Adds the names of the readers to paths; every reader reads the protocol's cards.</summary>
        public static void FindDevices(ref List<string> paths, string protocol)
        {
            IntPtr context;
            if (SCardEstablishContext(0, IntPtr.Zero, IntPtr.Zero, out context) != 0)
            {
                return;
            }
            int size = 0;
            if (SCardListReaders(context, null, null, ref size) == 0)
            {
                var names = new byte[size];
                if (SCardListReaders(context, null, names, ref size) == 0)
                {
                    // Each name ends with a NUL, and the list with one more.
                    paths.AddRange(Encoding.ASCII.GetString(names, 0, size).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries));
                }
            }
            SCardReleaseContext(context);
        }

        /// <summary>Reads the UID of the card on the reader named path, as hex.</summary>
        public static int Read(string path, string protocol, ref string uid)
        {
            if (protocol != CardProtocolType.ISO14443A)
            {
                return ApiStatusCode.ArgmentsError;
            }
            IntPtr context, card;
            int activeProtocol;
            if (SCardEstablishContext(0, IntPtr.Zero, IntPtr.Zero, out context) != 0)
            {
                return CardReaderStatusCode.ConnectFaild;
            }
            int ret = CardReaderStatusCode.ConnectFaild;
            // Shared, by T=0 or T=1; the card stays as it is after.
            if (SCardConnect(context, path, 2, 3, out card, out activeProtocol) == 0)
            {
                var sendPci = new SCARD_IO_REQUEST { dwProtocol = activeProtocol, cbPciLength = 8 };
                var answer = new byte[258];
                int length = answer.Length;
                ret = CardReaderStatusCode.ReadOrWriteFaild;
                // The answer is the UID followed by the status 90 00.
                if (SCardTransmit(card, ref sendPci, GetUid, GetUid.Length, IntPtr.Zero, answer, ref length) == 0
                    && length >= 2 && answer[length - 2] == 0x90 && answer[length - 1] == 0x00)
                {
                    uid = CommonClass.BytesToHex(answer.Take(length - 2).ToArray());
                    ret = CardReaderStatusCode.Success;
                }
                SCardDisconnect(card, 0);
            }
            SCardReleaseContext(context);
            return ret;
        }
    }
}

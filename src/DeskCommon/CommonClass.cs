using System;
using System.Text;

namespace G.DeskCommon
{
    public static class CommonClass
    {
        /// <summary>How long (ms) a request waits for another one on the same printer, display or scale.</summary>
        public static int PrintTimeOut = 10000;

        /// <summary>How long (ms) a read waits for another one on the same card reader.</summary>
        public static int CardReaderTimeOut = 5000;

        /// <summary>The text's bytes in the system's code page, as hex.</summary>
        public static string StringToHex(string s)
        {
            return BytesToHex(Encoding.Default.GetBytes(s));
        }

        public static string BytesToHex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        public static byte[] HexToBytes(string hex)
        {
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }
    }
}

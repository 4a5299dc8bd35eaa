using G.DeskCommon.Model;
using System.Globalization;
using System.Text.RegularExpressions;

namespace G.DeskCommon.Scale
{
    /// <summary>
    /// Scales on serial ports. A scale sends its weight over and over, one frame a line, such as
    /// "ST,GS,+0001.250kg".
    /// </summary>
    public class CommScaleOperation : CommOperation
    {
        /// <summary>The weight in the first whole frame that arrives after the call.</summary>
        public static int GetWeight(string address, int boudRate, out string weight)
        {
            string frame = null;
            var ret = Use(address, boudRate, port =>
            {
                // Frames waiting in the buffer are old, and the one that follows may be cut.
                port.DiscardInBuffer();
                port.ReadLine();
                frame = port.ReadLine();
            });
            weight = null;
            if (ret != PrinterStatusCode.Success)
            {
                return ret;
            }
            var number = Regex.Match(frame, @"[-+]?\d+(\.\d+)?");
            if (!number.Success)
            {
                Logger.Current.Error(address + ": no weight in " + frame);
                return PrinterStatusCode.ReadOrWriteFaild;
            }
            weight = decimal.Parse(number.Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
            return PrinterStatusCode.Success;
        }
    }
}

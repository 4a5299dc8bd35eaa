namespace G.DeskCommon.Printer
{
    /// <summary>
    /// Customer displays (VFD) on serial ports.
    /// </summary>
    public class CommDisplayOperation : CommOperation
    {
    }
}

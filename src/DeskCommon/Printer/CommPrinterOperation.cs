namespace G.DeskCommon.Printer
{
    /// <summary>
    /// Printers on serial ports.
    /// </summary>
    public class CommPrinterOperation : CommOperation
    {
    }
}

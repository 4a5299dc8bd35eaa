/*
 * Defines the find reply envelopes, one per printer, display or scale kind. Each holds a retCode
 * and an array of that kind's device models. FindInfoModel describes a search by deviceType and
 * instructionSet.
 */
using G.DeskCommon;
using G.DeskCommon.Printer.Protocol;

namespace G.HttpServer.Model {
  public class USBPrinterFindModel {
    public int retCode { get; set; }
    public USBPrinterModel[] data { get; set; }
  }

  public class BTPrinterFindModel {
    public int retCode { get; set; }
    public BTPrinterModel[] data { get; set; }
  }
  public class WifiPrinterFindModel {
    public int retCode { get; set; }
    public WifiPrinterModel[] data { get; set; }
  }
  public class CommPrinterFindModel {
    public int retCode { get; set; }
    public CommPrinterModel[] data { get; set; }
  }
  public class CommDisplayFindModel {
    public int retCode { get; set; }
    public CommDisplayModel[] data { get; set; }
  }

  public class WindowsPrinterFindModel {
    public int retCode { get; set; }
    public WindowsPrinterModel[] data { get; set; }
  }
  public class CommScaleFindModel {
    public int retCode { get; set; }
    public CommScaleModel[] data { get; set; }
  }

  /// <summary>
  /// WifiFindInfo extends this with an ip and a port for network searches.
  /// </summary>
  public class FindInfoModel {
    public string deviceType { get; set; }
    public string instructionSet { get; set; }
  }
}

/*
 * Describes a network printer as listed in a find reply, with type fixed to "wifi". Its deviceInfo
 * holds the address and port. WifiFindInfo gives a search request an ip and port in addition to
 * the inherited deviceType and instructionSet.
 */
using G.DeskCommon;
using G.DeskCommon.Printer;
using G.DeskCommon.Printer.Protocol;
using G.DeskCommon.Model;

namespace G.HttpServer.Model {
  public class WifiPrinterModel {
    public string type {
      get {
        return "wifi";
      }
    }
    public string address { get; set; }
    public string productName { get; set; }
    public string manufacturer { get; set; }
    public WifiDeviceInfo deviceInfo { get; set; }
  }

  public class WifiDeviceInfo : IExternalDeviceInfo {
    public string address { get; set; }
    public int port { get; set; }
    public string extDeviceType { get; set; }
    public string instructionSet { get; set; }
  }

  /// <summary>
  /// With the inherited fields, search JSON can carry deviceType, instructionSet, ip and port.
  /// </summary>
  public class WifiFindInfo : FindInfoModel {
    public string ip { get; set; }
    public int port { get; set; }
  }
}

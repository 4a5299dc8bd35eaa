/*
 * Describes a USB printer as listed in a find reply, with type fixed to "usb". Its deviceInfo
 * holds fileName together with extDeviceType and instructionSet.
 */
using G.DeskCommon.Printer;
using G.DeskCommon.Printer.Protocol;
using G.DeskCommon.Model;

namespace G.HttpServer.Model {
  public class USBPrinterModel {
    /// <summary>
    /// The type has only a getter, so "usb" is written out and never read from JSON.
    /// </summary>
    public string type {
      get {
        return "usb";
      }
    }
    public string address { get; set; }
    public string productName { get; set; }
    public string manufacturer { get; set; }
    public USBDeviceInfo deviceInfo { get; set; }
  }

  public class USBDeviceInfo : IExternalDeviceInfo {
    public string fileName { get; set; }
    public string extDeviceType { get; set; }
    public string instructionSet { get; set; }
  }
}

/*
 * Declares the JSON shapes for printers, customer displays and scales, grouped by connection kind:
 * bluetooth, serial and Windows. Each device model pairs a fixed, read-only type string with
 * descriptive fields. Its deviceInfo implements IExternalDeviceInfo and carries the connection
 * parameters, extDeviceType and instructionSet. The display and scale info classes set
 * extDeviceType in their constructors, while the printer info classes leave it null unless it is
 * assigned. ExternalDeviceType holds the strings used for extDeviceType.
 */
using G.DeskCommon;
using G.DeskCommon.Printer;
using G.DeskCommon.Printer.Protocol;
using G.DeskCommon.Model;

namespace G.HttpServer.Model {
  public class BTPrinterModel {
    /// <summary>
    /// The type getter has no setter, so "bluetooth" is written on output and ignored on input.
    /// </summary>
    public string type {
      get {
        return "bluetooth";
      }
    }
    public string address { get; set; }
    public string productName { get; set; }
    public string manufacturer { get; set; }
    public BTDeviceInfo deviceInfo { get; set; }
  }

  public class BTDeviceInfo : IExternalDeviceInfo {
    public string address { get; set; }
    public bool authenticated { get; set; }
    public string pin { get; set; }
    public string extDeviceType { get; set; }
    public string instructionSet { get; set; }
  }
  #region comm display
  public class CommDisplayModel {
    public string address { get; set; }
    public CommDisplayDeviceInfo deviceInfo { get; set; }

  }
  public class CommDisplayDeviceInfo : IExternalDeviceInfo {
    public string address { get; set; }
    /// <summary>
    /// The property name is the JSON key, so renaming it changes the wire format that clients send
    /// and receive.
    /// </summary>
    public int boudRate { get; set; }
    public string extDeviceType { get; set; }
    public string instructionSet { get; set; }
    /// <summary>
    /// Json.NET runs this constructor before assigning properties. Incoming JSON with extDeviceType
    /// overrides "vfd", and JSON without it keeps "vfd".
    /// </summary>
    public CommDisplayDeviceInfo() {
      extDeviceType = ExternalDeviceType.Vfd;
    }
  }
  #endregion
  public class CommPrinterModel {
    public string type {
      get {
        return "comm";
      }
    }
    public string address { get; set; }
    public string productName { get; set; }
    public string manufacturer { get; set; }
    public CommDeviceInfo deviceInfo { get; set; }
  }

  public class CommDeviceInfo : IExternalDeviceInfo {
    public string address { get; set; }
    public int boudRate { get; set; }
    public string extDeviceType { get; set; }
    public string instructionSet { get; set; }
  }

  #region comm scale

  public class CommScaleModel {
    public string type {
      get {
        return "comm";
      }
    }
    public string address { get; set; }
    public string productName { get; set; }
    public CommScaleDeviceInfo deviceInfo { get; set; }

  }
  public class CommScaleDeviceInfo : IExternalDeviceInfo {
    public string address { get; set; }
    public int boudRate { get; set; }
    public string extDeviceType { get; set; }
    public string instructionSet { get; set; }
    /// <summary>
    /// As with the display, a scale info parsed from JSON without extDeviceType keeps "scale".
    /// </summary>
    public CommScaleDeviceInfo() {
      extDeviceType = ExternalDeviceType.Scale;
    }
  }

  /// <summary>
  /// Inherits retCode, so the body looks like {"retCode":...,"data":{"weight":"..."}}, with weight
  /// carried as a string.
  /// </summary>
  public class CommScaleWeightModel : RetCodeModel {
    public CommScaleWeightInfo data { get; set; }
  }

  public class CommScaleWeightInfo {
    public string weight { get; set; }
  }

  #endregion
  public class WindowsPrinterModel {
    public string type {
      get {
        return "windows";
      }
    }
    public string name { get; set; }
    public string productName { get; set; }
    public string manufacturer { get; set; }
    public WindowsDeviceInfo deviceInfo { get; set; }
  }

  public class WindowsDeviceInfo : IExternalDeviceInfo {
    public string name { get; set; }
    public string extDeviceType { get; set; }
    public string instructionSet { get; set; }
  }

  /// <summary>
  /// These strings are the extDeviceType values; for example, a new CommScaleDeviceInfo starts with
  /// "scale".
  /// </summary>
  public static class ExternalDeviceType {
    public static string ReceiptPrinter = "receipt-printer";
    public static string LabelPrinter = "label-printer";
    public static string Vfd = "vfd";
    public static string Scale = "scale";
  }

}

using G.DeskCommon;
using G.DeskCommon.Model;
using G.DeskCommon.Printer;
using G.DeskCommon.Printer.Protocol;
using G.HttpServer.Ads;
using G.HttpServer.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Text;

namespace G.HttpServer.Controller
{
    /// <summary>
    /// Serves printer routes for the connection that the type header names (usb, bluetooth, wifi,
    /// comm or windows); any other type answers ArgmentsError. Print data is hex.
    /// </summary>
    class PrinterController : ApiController
    {
        internal static PrinterController Current = new PrinterController();

        /// <summary>One lock object per printer, as DisplayController keeps per port.</summary>
        private static ConcurrentDictionary<string, object> _sync = new ConcurrentDictionary<string, object>();

        public void PostFind(HttpListenerContext ctx)
        {
            var type = ctx.Request.Headers["type"];
            // The find info gives the deviceType and instructionSet that the found printers carry;
            // for wifi it also names the ip and port to probe.
            var find = JsonConvert.DeserializeObject<WifiFindInfo>(ctx.Request.Headers["info"] ?? "{}");
            object findModel;
            string[] names;
            if (type == PrinterType.Usb)
            {
                USBPrinterOperation.FindDevices(out names);
                findModel = new USBPrinterFindModel { data = names.Select(name => new USBPrinterModel
                {
                    address = name,
                    deviceInfo = new USBDeviceInfo { fileName = name, extDeviceType = find.deviceType, instructionSet = find.instructionSet }
                }).ToArray() };
            }
            else if (type == PrinterType.Bluetooth)
            {
                findModel = new BTPrinterFindModel { data = BTPrinterOperation.FindDevices().Select(device => new BTPrinterModel
                {
                    address = device.Address,
                    productName = device.Name,
                    deviceInfo = new BTDeviceInfo { address = device.Address, authenticated = device.Authenticated, extDeviceType = find.deviceType, instructionSet = find.instructionSet }
                }).ToArray() };
            }
            else if (type == PrinterType.Wifi)
            {
                bool answers = WifiPrinterOperation.Check(find.ip, find.port) == PrinterStatusCode.Success;
                findModel = new WifiPrinterFindModel { data = answers ? new[] { new WifiPrinterModel
                {
                    address = find.ip,
                    deviceInfo = new WifiDeviceInfo { address = find.ip, port = find.port, extDeviceType = find.deviceType, instructionSet = find.instructionSet }
                } } : new WifiPrinterModel[0] };
            }
            else if (type == PrinterType.Comm)
            {
                CommPrinterOperation.FindDevices(out names);
                findModel = new CommPrinterFindModel { data = names.Select(name => new CommPrinterModel
                {
                    address = name,
                    deviceInfo = new CommDeviceInfo { address = name, boudRate = 9600, extDeviceType = find.deviceType, instructionSet = find.instructionSet }
                }).ToArray() };
            }
            else if (type == PrinterType.Windows)
            {
                WindowsPrinterOperation.FindDevices(out names);
                findModel = new WindowsPrinterFindModel { data = names.Select(name => new WindowsPrinterModel
                {
                    name = name,
                    productName = name,
                    deviceInfo = new WindowsDeviceInfo { name = name, extDeviceType = find.deviceType, instructionSet = find.instructionSet }
                }).ToArray() };
            }
            else
            {
                ResponseReturnError(ctx, ApiStatusCode.ArgmentsError);
                return;
            }
            ResponseReturn(ctx, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(findModel)));
        }

        public void PostPrint(HttpListenerContext ctx)
        {
            if (!HasArguments(ctx))
            {
                return;
            }
            Execute(ctx, CommonClass.StringToHex(ReadBody(ctx)));
        }

        /// <summary>The print-code page turns the body's HTML into the code that is printed.</summary>
        public void PostPrintHtml(HttpListenerContext ctx)
        {
            if (!HasArguments(ctx))
            {
                return;
            }
            string code;
            if (!AdsForm.BrowserHost.GeneratePosCode(ReadBody(ctx), ctx.Request.Headers["info"], out code))
            {
                Logger.Current.Error("GeneratePosCode: " + code);
                int ret;
                ResponseReturnError(ctx, int.TryParse(code, out ret) ? ret : PrinterStatusCode.GeneratePosCodeFaild);
                return;
            }
            Execute(ctx, code);
        }

        public void PostCheck(HttpListenerContext ctx)
        {
            if (HasArguments(ctx))
            {
                Execute(ctx, null);
            }
        }

        private string ReadBody(HttpListenerContext ctx)
        {
            using (var reader = new System.IO.StreamReader(ctx.Request.InputStream, ctx.Request.ContentEncoding))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Prints hex (checks, when hex is null) on the printer that the info header names, holding
        /// the printer's lock.
        /// </summary>
        private void Execute(HttpListenerContext ctx, string hex)
        {
            var type = ctx.Request.Headers["type"];
            var infoString = ctx.Request.Headers["info"];
            string device;
            Func<string, int> print;
            Func<int> check;
            if (type == PrinterType.Usb)
            {
                var info = JsonConvert.DeserializeObject<USBDeviceInfo>(infoString);
                device = info.fileName;
                print = data => USBPrinterOperation.Print(info.fileName, data);
                check = () => USBPrinterOperation.Check(info.fileName);
            }
            else if (type == PrinterType.Bluetooth)
            {
                var info = JsonConvert.DeserializeObject<BTDeviceInfo>(infoString);
                device = info.address;
                print = data => BTPrinterOperation.Print(info.address, info.authenticated, info.pin, data);
                check = () => BTPrinterOperation.Check(info.address, info.authenticated, info.pin);
            }
            else if (type == PrinterType.Wifi)
            {
                var info = JsonConvert.DeserializeObject<WifiDeviceInfo>(infoString);
                device = info.address + ":" + info.port;
                print = data => WifiPrinterOperation.Print(info.address, info.port, data);
                check = () => WifiPrinterOperation.Check(info.address, info.port);
            }
            else if (type == PrinterType.Comm)
            {
                var info = JsonConvert.DeserializeObject<CommDeviceInfo>(infoString);
                device = info.address;
                print = data => CommPrinterOperation.Print(info.address, info.boudRate, data);
                check = () => CommPrinterOperation.Check(info.address, info.boudRate);
            }
            else if (type == PrinterType.Windows)
            {
                var info = JsonConvert.DeserializeObject<WindowsDeviceInfo>(infoString);
                device = info.name;
                print = data => WindowsPrinterOperation.Print(info.name, data);
                check = () => WindowsPrinterOperation.Check(info.name);
            }
            else
            {
                ResponseReturnError(ctx, ApiStatusCode.ArgmentsError);
                return;
            }

            int ret = RunLocked(_sync, device, () => hex == null ? check() : print(hex));
            ResponseReturnError(ctx, ret);
        }
    }
}

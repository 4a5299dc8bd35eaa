/*
 * Runs printer tests over the HTTP routes, one for each connection type. Each sets up a device the
 * program can reach: a socat serial link, a loopback TCP listener, or files under the device
 * directory. It then finds the device, prints twice and checks what arrived. Failure codes are
 * checked too, for unreachable devices, a wrong pin, HTML without text and unknown types.
 */
using G.DeskCommon.Model;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Linq;
using Xunit;

namespace G.HttpServer.Tests
{
    [Collection("agent")]
    public class PrinterTests
    {
        private static JToken Find(string type, object info = null)
        {
            return Agent.Call("POST", "/printer/find", type, info)["data"];
        }

        [Fact]
        public void CommPrinterIsFoundAndPrints()
        {
            using (var printer = new SerialCable())
            {
                // Other serial ports may be listed as well, so the test picks the entry whose
                // address is this cable's port.
                var device = Find("comm", new { deviceType = "receipt-printer", instructionSet = "escpos" })
                    .Single(d => (string)d["address"] == printer.Port)["deviceInfo"];
                Assert.Equal("receipt-printer", (string)device["extDeviceType"]);
                Assert.Equal("escpos", (string)device["instructionSet"]);
                Assert.Equal(0, Agent.Post("/printer/print", "comm", device, "First"));
                // Read waits for exactly as many bytes as were sent: "First" is 5.
                Assert.Equal("First", printer.Read(5));
                Assert.Equal(0, Agent.Post("/printer/print", "comm", device, "Second"));
                Assert.Equal("Second", printer.Read(6));
                Assert.Equal(0, Agent.Post("/printer/check", "comm", device));
            }
        }

        [Fact]
        public void WifiPrinterIsFoundAndPrints()
        {
            using (var printer = new TcpPrinter())
            {
                // The silent printer test expects a port with nothing listening to be left out of
                // the list; Single asserts that there is exactly one entry.
                var device = Find("wifi", new { ip = "localhost", port = printer.Port, deviceType = "label-printer" }).Single()["deviceInfo"];
                Assert.Equal("label-printer", (string)device["extDeviceType"]);
                foreach (var text in new[] { "First", "Second" })
                {
                    // The receiving task starts before the post and is awaited after it.
                    var received = printer.Receive();
                    Assert.Equal(0, Agent.Post("/printer/print", "wifi", device, text));
                    Assert.Equal(text, received.Result);
                }
            }
        }

        [Fact]
        public void SilentWifiPrinterIsNotFoundAndFails()
        {
            int port;
            // Disposing the listener right away frees a port that has nothing listening on it.
            using (var gone = new TcpPrinter())
            {
                port = gone.Port;
            }
            Assert.Empty(Find("wifi", new { ip = "localhost", port }));
            Assert.Equal(PrinterStatusCode.ConnectFaild, Agent.Post("/printer/print", "wifi", new { address = "localhost", port }, "x"));
        }

        [Fact]
        public void HtmlIsPrintedAsTheCodeOfItsText()
        {
            using (var printer = new TcpPrinter())
            {
                var info = new { address = "localhost", port = printer.Port };
                var received = printer.Receive();
                // Tags are stripped, so the printer receives "ReceiptTea 3.00", with nothing
                // between the two elements' texts.
                Assert.Equal(0, Agent.Post("/printer/print/html", "wifi", info, "<h1>Receipt</h1><p>Tea 3.00</p>"));
                Assert.Equal("ReceiptTea 3.00", received.Result);
                // HTML with no text gets an error from the page, answered as GeneratePosCodeFaild.
                Assert.Equal(PrinterStatusCode.GeneratePosCodeFaild, Agent.Post("/printer/print/html", "wifi", info, "<p></p>"));
            }
        }

        [Fact]
        public void UnknownTypeAnswersArgmentsError()
        {
            Assert.Equal(ApiStatusCode.ArgmentsError, Agent.Post("/printer/find", "lpt", null));
            Assert.Equal(ApiStatusCode.ArgmentsError, Agent.Post("/printer/print", "lpt", new { address = "lpt1" }, "x"));
        }

        [Fact]
        public void UsbPrinterIsFoundAndPrints()
        {
            // The test expects the files of the usb folder under the device directory to be listed
            // as device paths.
            string path = Path.Combine(Agent.Devices, "usb", "printer1");
            File.WriteAllText(path, "");
            var device = Find("usb").Single(d => (string)d["address"] == path)["deviceInfo"];
            Assert.Equal(path, (string)device["fileName"]);
            Assert.Equal(0, Agent.Post("/printer/print", "usb", device, "First"));
            Assert.Equal("First", File.ReadAllText(path));
            // The file is emptied so that the next check compares only what that print wrote.
            File.WriteAllText(path, "");
            Assert.Equal(0, Agent.Post("/printer/print", "usb", device, "Second"));
            Assert.Equal("Second", File.ReadAllText(path));
            // A path that does not exist fails at open, giving ConnectFaild.
            Assert.Equal(PrinterStatusCode.ConnectFaild, Agent.Post("/printer/print", "usb", new { fileName = path + "-gone" }, "x"));
        }

        [Fact]
        public void WindowsPrinterIsFoundAndPrints()
        {
            string path = Path.Combine(Agent.Devices, "printers", "Receipt");
            File.WriteAllText(path, "");
            var device = Find("windows").Single(d => (string)d["name"] == "Receipt")["deviceInfo"];
            Assert.Equal(0, Agent.Post("/printer/print", "windows", device, "First"));
            Assert.Equal(0, Agent.Post("/printer/print", "windows", device, "Second"));
            // Both jobs end up in the one file, in order, so the test expects their texts joined.
            Assert.Equal("FirstSecond", File.ReadAllText(path));
            Assert.Equal(PrinterStatusCode.ConnectFaild, Agent.Post("/printer/print", "windows", new { name = "Gone" }, "x"));
        }

        [Fact]
        public void BluetoothPrinterPairsByPinAndPrints()
        {
            using (var printer = new TcpPrinter())
            {
                // Each bluetooth file holds "pin port name"; both devices lead to the same
                // listener, and only the first has pin 1234.
                File.WriteAllText(Path.Combine(Agent.Devices, "bluetooth", "00A0B0C0D0E1"), "1234 " + printer.Port + " BT Printer");
                File.WriteAllText(Path.Combine(Agent.Devices, "bluetooth", "00A0B0C0D0E2"), "0000 " + printer.Port + " Other");
                var device = Find("bluetooth").Single(d => (string)d["address"] == "00A0B0C0D0E1");
                Assert.Equal("BT Printer", (string)device["productName"]);
                Assert.False((bool)device["deviceInfo"]["authenticated"]);
                // The pin in deviceInfo is what gets the device paired, since an unpaired
                // address's stream is refused.
                device["deviceInfo"]["pin"] = "1234";
                foreach (var text in new[] { "First", "Second" })
                {
                    var received = printer.Receive();
                    Assert.Equal(0, Agent.Post("/printer/print", "bluetooth", device["deviceInfo"], text));
                    Assert.Equal(text, received.Result);
                }
                // The second device's pin is 0000, so pairing with 1234 fails and print answers
                // PairFaild.
                Assert.Equal(PrinterStatusCode.PairFaild, Agent.Post("/printer/print", "bluetooth", new { address = "00A0B0C0D0E2", pin = "1234" }, "x"));
            }
        }
    }
}

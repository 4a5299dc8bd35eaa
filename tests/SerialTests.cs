/*
 * Exercises the agent's serial endpoints for the customer display (vfd) and the scale over HTTP.
 * Each test opens a SerialCable, passes its Port as the address, and reads from or writes to the
 * cable's other end. Requests go through Agent.Call, which yields the parsed JSON, or Agent.Post,
 * whose result is compared with a status code. Being in the "agent" collection keeps these tests
 * from running in parallel with ServerTests, which shares it.
 */
using G.DeskCommon.Model;
using System.Linq;
using Xunit;

namespace G.HttpServer.Tests
{
    [Collection("agent")]
    public class SerialTests
    {
        [Fact]
        public void DisplayFindListsThePorts()
        {
            using (var display = new SerialCable())
            {
                // Single throws unless the found list holds exactly one entry whose address equals
                // the cable's port, so a missing or duplicated port fails the test.
                var device = Agent.Call("POST", "/vfd/find", "comm")["data"].Single(d => (string)d["address"] == display.Port);
                // A found display is reported at 2400 baud under the deviceInfo key boudRate.
                Assert.Equal(2400, (int)device["deviceInfo"]["boudRate"]);
            }
        }

        [Fact]
        public void DisplayShowsTheBodysText()
        {
            using (var display = new SerialCable())
            {
                Assert.Equal(0, Agent.Post("/vfd/print", "comm", new { address = display.Port, boudRate = 2400 }, "Total 12.50"));
                // Read takes as many characters as the printed text has, 11 for "Total 12.50", so
                // the body must reach the cable unchanged.
                Assert.Equal("Total 12.50", display.Read(11));
            }
        }

        [Fact]
        public void DisplayCheckOpensThePortOrFails()
        {
            using (var display = new SerialCable())
            {
                Assert.Equal(0, Agent.Post("/vfd/check", "comm", new { address = display.Port, boudRate = 2400 }));
            }
            // Once the using block has disposed the cable, a check on a path with no port behind
            // it must answer ConnectFaild instead of 0.
            Assert.Equal(PrinterStatusCode.ConnectFaild, Agent.Post("/vfd/check", "comm", new { address = "/dev/ttyUSB99" }));
        }

        [Fact]
        public void ScaleFindListsThePorts()
        {
            using (var scale = new SerialCable())
            {
                var device = Agent.Call("POST", "/scale/find", "comm")["data"].Single(d => (string)d["address"] == scale.Port);
                // The scale search tags each found entry with extDeviceType "scale".
                Assert.Equal("scale", (string)device["deviceInfo"]["extDeviceType"]);
            }
        }

        [Fact]
        public void ScaleGivesTheWeightThatItSends()
        {
            using (var scale = new SerialCable())
            {
                var info = new { address = scale.Port, boudRate = 9600 };
                // The frame is sent before the request, so the weight comes from it: "+0001.250kg"
                // reads back as "1.250", with the sign, leading zeros and unit dropped.
                scale.Send("ST,GS,+0001.250kg\r\n");
                Assert.Equal("1.250", (string)Agent.Call("POST", "/scale/getWeight", "comm", info)["data"]["weight"]);
                // A second, different frame shows that each request reads the latest weight rather
                // than one kept from the first read.
                scale.Send("ST,GS,+0000.800kg\r\n");
                Assert.Equal("0.800", (string)Agent.Call("POST", "/scale/getWeight", "comm", info)["data"]["weight"]);
            }
        }

        [Fact]
        public void ScaleCheckOpensThePortOrFails()
        {
            using (var scale = new SerialCable())
            {
                Assert.Equal(0, Agent.Post("/scale/check", "comm", new { address = scale.Port, boudRate = 9600 }));
            }
            Assert.Equal(PrinterStatusCode.ConnectFaild, Agent.Post("/scale/check", "comm", new { address = "/dev/ttyUSB99" }));
        }

        [Fact]
        public void SelfCheckGoesToTheKindOfDeviceThatInfoNames()
        {
            using (var display = new SerialCable())
            using (var scale = new SerialCable())
            using (var printer = new TcpPrinter())
            {
                // /check routes by the extDeviceType in the info: serial devices go with type
                // comm, while the TCP label printer goes with type wifi plus an address and port.
                Assert.Equal(0, Agent.Post("/check", "comm", new { extDeviceType = "vfd", address = display.Port }));
                Assert.Equal(0, Agent.Post("/check", "comm", new { extDeviceType = "scale", address = scale.Port }));
                Assert.Equal(0, Agent.Post("/check", "wifi", new { extDeviceType = "label-printer", address = "localhost", port = printer.Port }));
                // The display knows only comm.
                Assert.Equal(ApiStatusCode.ArgmentsError, Agent.Post("/check", "wifi", new { extDeviceType = "vfd", address = "localhost", port = printer.Port }));
            }
        }

        [Fact]
        public void MissingHeaderOrBodyAnswersArgmentsError()
        {
            // A null info header, an empty body and a request with neither type nor info each
            // answer ArgmentsError.
            Assert.Equal(ApiStatusCode.ArgmentsError, Agent.Post("/vfd/print", "comm", null, "text"));
            Assert.Equal(ApiStatusCode.ArgmentsError, Agent.Post("/vfd/print", "comm", new { address = "/dev/ttyUSB99" }, ""));
            Assert.Equal(ApiStatusCode.ArgmentsError, Agent.Post("/scale/getWeight", null, null));
        }
    }
}

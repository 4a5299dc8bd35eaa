/*
 * Tests the card reader routes over HTTP. Each test first rewrites the readers folder under the
 * device directory, with one file per reader named after it and holding its card's UID. It then
 * checks find, read, and the refusal of types other than pcsc.
 */
using G.DeskCommon.Model;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Linq;
using Xunit;

namespace G.HttpServer.Tests
{
    [Collection("agent")]
    public class CardReaderTests
    {
        /// <summary>Only these readers, each with the card of the UID after its name ("": none).</summary>
        private static void Readers(params string[] namesAndUids)
        {
            string folder = Path.Combine(Agent.Devices, "readers");
            // Readers left by earlier tests are deleted, so only the named ones exist.
            foreach (var file in Directory.GetFiles(folder)) File.Delete(file);
            // Arguments come in pairs, the name at i and the UID at i+1; an empty UID writes an
            // empty file.
            for (int i = 0; i < namesAndUids.Length; i += 2) File.WriteAllText(Path.Combine(folder, namesAndUids[i]), namesAndUids[i + 1]);
        }

        private static JObject Read(object info)
        {
            return Agent.Call("POST", "/cardreader/read", "pcsc", info);
        }

        [Fact]
        public void FindListsTheReaders()
        {
            Readers("Reader A", "04A1B2C3", "Reader B", "");
            var found = Agent.Call("POST", "/cardreader/find", "pcsc");
            Assert.Equal(new[] { "Reader A", "Reader B" }, found["data"].Select(d => (string)d["name"]));
            Assert.Equal("Reader B", (string)found["data"][1]["deviceInfo"]["path"]);
            Assert.Equal("ISO14443A", (string)found["data"][1]["deviceInfo"]["protocol"]);
        }

        [Fact]
        public void ReadGivesTheUidOfTheCardOnTheNamedOrFirstReader()
        {
            Readers("Reader A", "04A1B2C3", "Reader B", "08112233445566");
            var read = Read(new { path = "Reader B" });
            Assert.Equal(0, (int)read["retCode"]);
            Assert.Equal("08112233445566", (string)read["data"]["uid"]);
            // With no path, read takes the first reader, here Reader A.
            Assert.Equal("04A1B2C3", (string)Read(null)["data"]["uid"]);
        }

        [Fact]
        public void ReaderWithoutCardOrNoReaderFails()
        {
            Readers("Reader A", "");
            // A reader whose file is empty, as with no card, answers ConnectFaild, and so does a
            // read with no reader at all.
            Assert.Equal(CardReaderStatusCode.ConnectFaild, (int)Read(new { path = "Reader A" })["retCode"]);
            Readers();
            Assert.Equal(CardReaderStatusCode.ConnectFaild, (int)Read(null)["retCode"]);
        }

        [Fact]
        public void TypeOtherThanPcscAnswersArgmentsError()
        {
            Assert.Equal(ApiStatusCode.ArgmentsError, Agent.Post("/cardreader/find", "hid", null));
            Assert.Equal(ApiStatusCode.ArgmentsError, Agent.Post("/cardreader/read", "hid", null));
        }
    }
}

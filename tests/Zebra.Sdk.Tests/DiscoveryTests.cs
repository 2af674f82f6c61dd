/*
 * Checks printer discovery end to end: Reply builds discovery datagrams byte by byte,
 * DiscoveredPrinterNetwork turns them into a field map and a TCP connection, ZebraUrlParser
 * decodes query strings, CommandLineDiscoHandler writes plain, XML or JSON output, and the
 * discover command runs against a DiscoveryResponder on loopback. Each test instance starts its
 * own responder and writes its port into the static NetworkDiscoverer.DiscoveryPort, so the
 * command-line runs reach it; Dispose stops it. The Console collection keeps these tests from
 * running in parallel with the other classes that share that static and the console.
 */
using System.Net;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using PrinterStandIn;
using Xunit;
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer.Discovery;

namespace Zebra.Sdk.Tests
{
    /// <summary>
    /// Network and URL discovery: the reply and URL parsing, the command line's output, discovery of
    /// the printer stand-in's discovery port on 127.0.0.1.
    /// </summary>
    [Collection("Console")]
    public class DiscoveryTests : IDisposable
    {
        /// <summary>
        /// 200 two-byte UTF-8 characters make a 400-byte value, more than one length byte can hold,
        /// so Reply has to write the length as 1, 144.
        /// </summary>
        private static readonly string LONG_NAME = new string('é', 200);

        /// <summary>
        /// The discover test expects 9101 as PORT_NUMBER in its XML output.
        /// </summary>
        private readonly DiscoveryResponder responder = new DiscoveryResponder(PrinterState.Load(PrinterState.DefaultSettingsFile), 9101);

        public DiscoveryTests()
        {
            // Port 0 lets the system choose a free port, which can only be read back from
            // responder.Port after Start.
            responder.Start(IPAddress.Loopback, 0);
            NetworkDiscoverer.DiscoveryPort = responder.Port;
        }

        public void Dispose()
        {
            responder.Dispose();
        }

        [Fact]
        public void ReplyFieldsBecomeTheDiscoveryData()
        {
            // ADDRESS in the expected map comes from the first constructor argument, not from the
            // reply.
            DiscoveredPrinterNetwork printer = new DiscoveredPrinterNetwork("127.0.0.1",
                Reply("MODEL", "M", "SYSTEM_NAME", LONG_NAME, "PORT_NUMBER", "6101"));

            Assert.Equal(new Dictionary<string, string> { { "MODEL", "M" }, { "SYSTEM_NAME", LONG_NAME }, { "PORT_NUMBER", "6101" }, { "ADDRESS", "127.0.0.1" } },
                printer.DiscoveryDataMap);
            // The connection is built from ADDRESS and PORT_NUMBER.
            Assert.Equal("TCP:127.0.0.1:6101", printer.GetConnection().ToString());
        }

        /// <summary>
        /// The first datagram differs from Reply's 1, 2 header; the second announces a 5-byte field
        /// name but supplies one byte; the third announces a 3-byte value but supplies one byte.
        /// </summary>
        [Theory]
        [InlineData(new byte[] { 1, 1 })]
        [InlineData(new byte[] { 1, 2, 5, (byte)'M' })]
        [InlineData(new byte[] { 1, 2, 1, (byte)'M', 0, 3, (byte)'a' })]
        public void OtherDatagramsAreNoReply(byte[] datagram)
        {
            Assert.Throws<DiscoveryException>(() => new DiscoveredPrinterNetwork("127.0.0.1", datagram));
        }

        [Fact]
        public void UrlVariablesAreDecoded()
        {
            // Expected: %3A decodes to ':', '+' to a space, a key without '=' maps to an empty
            // value, and the #top fragment is not a variable.
            Dictionary<string, string> variables = new ZebraUrlParser().GetVariables("https://printers.example/apps/r/nfc?mB=000000000000&mW=ac%3A3f&c=a+b&flag#top");

            Assert.Equal(new Dictionary<string, string> { { "mB", "000000000000" }, { "mW", "ac:3f" }, { "c", "a b" }, { "flag", "" } }, variables);
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void HandlerPrintsPlainJsonOrXml(bool xml, bool json)
        {
            // The two flags are xml, then json; the case with both set is not tested.
            CommandLineDiscoHandler handler = new CommandLineDiscoHandler(xml, json);
            // The model value contains '<' and '&', so the XML and JSON output only parses if the
            // value was escaped.
            DiscoveredPrinterNetwork printer = new DiscoveredPrinterNetwork("127.0.0.1", Reply("MODEL", "<M&>"));

            (string output, _) = Cli.Capture(() =>
            {
                handler.FoundPrinter(printer);
                // Reporting the same printer twice must give two entries; duplicates are not
                // merged.
                handler.FoundPrinter(printer);
                // The output is parsed as a whole document only after DiscoveryFinished has run.
                handler.DiscoveryFinished();
            });

            Assert.True(handler.DiscoveryComplete);
            if (xml)
            {
                Assert.Equal(new[] { "<M&>", "<M&>" }, XElement.Parse(output).Elements("PRINTER").Select(p => p.Element("MODEL").Value));
            }
            else if (json)
            {
                Assert.Equal(new[] { "<M&>", "<M&>" }, JObject.Parse(output)["printers"].Select(p => (string)p["MODEL"]));
            }
            else
            {
                // Plain mode prints one address per printer found.
                Assert.Equal("127.0.0.1\n127.0.0.1\n", output.Replace("\r", ""));
            }
        }

        [Theory]
        [InlineData("-s 127.0.0.1 --json", "\"HARDWARE_ADDRESS\": \"02:00:00:00:00:01\"", 0)]
        [InlineData("-s 127.0.0.1-3", "127.0.0.1\n", 0)]
        [InlineData("-s 127.0.0.* --xml", "<PORT_NUMBER>9101</PORT_NUMBER>", 0)]
        [InlineData("-r 127.0.0.1", "127.0.0.1\n", 0)]
        [InlineData("-s 127.0.0.2-9", "", 0)]
        [InlineData("-s 127.0.0", "Invalid subnet range '127.0.0'", 1)]
        public void DiscoverCommandFindsTheStandIn(string arguments, string expected, int exitCode)
        {
            (string output, int code) = Cli.Line("discover -t 300 " + arguments);

            // Contains with an empty string always passes, so for the no-printer case Assert.Empty
            // does the real check.
            if (expected == "")
            {
                Assert.Empty(output);
            }
            // Carriage returns are removed so Windows line endings compare equal.
            Assert.Contains(expected, output.Replace("\r", ""));
            Assert.Equal(exitCode, code);
        }

        /// <summary>
        /// Layout: the header bytes 1, 2, then for each name/value pair a one-byte name length, the
        /// ASCII name, a two-byte big-endian value length and the UTF-8 value. ("MODEL", "M") gives
        /// 1, 2, 5, 'M', 'O', 'D', 'E', 'L', 0, 1, 'M'. Fields must come in pairs, because an odd
        /// count makes fields[i + 1] throw.
        /// </summary>
        private static byte[] Reply(params string[] fields)
        {
            List<byte> reply = new List<byte> { 1, 2 };
            for (int i = 0; i < fields.Length; i += 2)
            {
                byte[] value = Encoding.UTF8.GetBytes(fields[i + 1]);
                // The character count equals the byte count only because names are ASCII.
                reply.Add((byte)fields[i].Length);
                reply.AddRange(Encoding.ASCII.GetBytes(fields[i]));
                // High byte first: 400 bytes are written as 1, 144.
                reply.AddRange(new[] { (byte)(value.Length >> 8), (byte)value.Length });
                reply.AddRange(value);
            }
            return reply.ToArray();
        }
    }
}

using System.Text;
using Xunit;
using Zebra.Sdk.Printer.Internal;

namespace Zebra.Sdk.Tests
{
    /// <summary>
    /// Firmware versions, and the update and weblink commands through ZebraCommandLine.Main against
    /// the printer stand-in on 127.0.0.1.
    /// </summary>
    [Collection("Console")]
    public class FirmwareTests : IDisposable
    {
        private readonly StandIn printer = new StandIn();

        public void Dispose()
        {
            printer.Dispose();
        }

        /// <summary>
        /// Only a first line starting with ~FIRMWARE gives a version: extra spaces and CRLF are
        /// dropped, ~FIRMWARE on a later line does not count, and an empty stream gives "".
        /// </summary>
        [Theory]
        [InlineData("~FIRMWARE  V1.0\r\n", "V1.0")]
        [InlineData("^XA^XZ\n~FIRMWARE V1.0 0\n", "")]
        [InlineData("", "")]
        public void ExtractFirmwareVersionReadsTheFirstLine(string content, string version)
        {
            Assert.Equal(version, FirmwareUtil.ExtractFirmwareVersion(new MemoryStream(Encoding.ASCII.GetBytes(content))));
        }

        /// <summary>
        /// The match ignores case and a leading space in the file's version, but two empty versions
        /// do not match.
        /// </summary>
        [Theory]
        [InlineData("V92.21.39Z", " v92.21.39z", true)]
        [InlineData("", "", false)]
        public void VersionsMatchOnlyWhenTheFileNamesThePrintersVersion(string printerVersion, string fileVersion, bool match)
        {
            Assert.Equal(match, FirmwareUtil.FirmwareVersionsMatch(printerVersion, fileVersion));
        }

        [Fact]
        public void UpdateInstallsANewVersionAndSkipsTheSameOne()
        {
            using TempFolder folder = new TempFolder();
            // The version is the word after ~FIRMWARE, so this file carries V92.21.40Z.
            string firmwareFile = folder.File("firmware.zpl", "~FIRMWARE V92.21.40Z 5\nIMAGE");

            (string output, int code) = Cli.Run("update", printer.Address, firmwareFile, "--verbose");

            Assert.Equal(0, code);
            Assert.Contains("is back online with firmware version V92.21.40Z", output);
            // The first run installs the firmware and restarts the printer once.
            Assert.Equal(1, printer.State.Restarts);

            (output, code) = Cli.Run("update", printer.Address, firmwareFile, "--verbose");

            // The second run finds the same version, so the restart count stays at 1.
            Assert.Contains("Printer is up to date with firmware version V92.21.40Z, not updating printer.", output);
            Assert.Equal(1, printer.State.Restarts);
        }

        /// <summary>
        /// An empty conn1 location is used first; if conn1 holds another address, conn2 is used.
        /// </summary>
        [Theory]
        [InlineData("", "weblink.ip.conn1.location")]
        [InlineData("https://other.example/", "weblink.ip.conn2.location")]
        public void WeblinkSetsAFreeLocationAndRestartsThePrinter(string location1, string configured)
        {
            printer.State.Settings["weblink.ip.conn1.location"] = location1;

            (string output, int code) = Cli.Run("weblink", printer.Address, "https://127.0.0.1/weblink/", "--verbose");

            Assert.Equal(0, code);
            Assert.Contains("Printer was successfully configured", output);
            Assert.Equal("https://127.0.0.1/weblink/", printer.State.Settings[configured]);
            Assert.Equal(1, printer.State.Restarts);
        }

        /// <summary>
        /// An address without a scheme is refused, and so is the case where both locations hold
        /// other addresses; both exit with 1.
        /// </summary>
        [Theory]
        [InlineData("127.0.0.1/weblink", "", "Invalid weblink address '127.0.0.1/weblink'")]
        [InlineData("https://127.0.0.1/weblink/", "https://other.example/", "Both weblink locations hold other addresses")]
        public void WeblinkRefusesAMalformedAddressOrTakenLocations(string url, string taken, string message)
        {
            printer.State.Settings["weblink.ip.conn1.location"] = taken;
            printer.State.Settings["weblink.ip.conn2.location"] = taken;

            (string output, int code) = Cli.Run("weblink", printer.Address, url);

            Assert.Equal(1, code);
            Assert.Contains(message, output);
            // Neither refusal restarts the printer.
            Assert.Equal(0, printer.State.Restarts);
        }
    }
}

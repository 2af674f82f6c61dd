using Xunit;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer;

namespace Zebra.Sdk.Tests
{
    /// <summary>
    /// The printer layer and its commands, through ZebraCommandLine.Main, against the printer
    /// stand-in on 127.0.0.1.
    /// </summary>
    [Collection("Console")]
    public class PrinterTests : IDisposable
    {
        private readonly StandIn printer = new StandIn();

        public void Dispose()
        {
            printer.Dispose();
        }

        [Theory]
        [InlineData("", "", "Ready to print")]
        [InlineData("", "head.latch=open", "Not ready to print: Head open")]
        [InlineData("-p", "media.status=out", "Paper out: True")]
        [InlineData("-o", "", "Total label count: 0")]
        [InlineData("-r", "", "ESTABLISHED with 127.0.0.1:")]
        public void StatusReportsThePrintersState(string option, string fault, string expected)
        {
            if (fault != "")
            {
                // Only the part after the first '=' becomes the value, so a value must not itself
                // contain '='.
                printer.State.Settings[fault.Split('=')[0]] = fault.Split('=')[1];
            }

            (string output, int code) = Cli.Run("status", printer.Address, option);

            Assert.Contains(expected, output);
            Assert.Equal(0, code);
        }

        [Theory]
        [InlineData("-c", "Configuration label")]
        [InlineData("-n", "Network configuration label")]
        [InlineData("-f", "Directory label")]
        [InlineData("-a", "Configuration label,Directory label,Network configuration label")]
        public void ConfigPrintsTheLabels(string option, string titles)
        {
            // -a prints the three labels in the order Configuration, Directory, Network.
            Assert.Equal(0, Cli.Run("config", printer.Address, option).Code);

            string[] expected = titles.Split(',');
            printer.Eventually(() => printer.State.Labels.Count == expected.Length);
            // A label's title is its first line.
            Assert.Equal(expected, printer.State.Labels.Select(label => label.Split('\n')[0]));
            // The total label count goes up once for each label printed.
            Assert.Equal(expected.Length.ToString(), printer.State.Settings["odometer.total_label_count"]);
        }

        [Theory]
        [InlineData("-p", 1, 0)]
        [InlineData("-n", 0, 1)]
        public void ResetRestartsThePrinterOrItsNetwork(string option, int restarts, int networkRestarts)
        {
            // -p restarts the printer, -n only its network.
            Assert.Equal(0, Cli.Run("reset", printer.Address, option).Code);

            // The test waits for either counter, then checks which one moved.
            printer.Eventually(() => printer.State.Restarts + printer.State.NetworkRestarts > 0);
            Assert.Equal(restarts, printer.State.Restarts);
            Assert.Equal(networkRestarts, printer.State.NetworkRestarts);
        }

        /// <summary>
        /// -p restores the friendly name to STANDIN, -n restores the port to 9100, and -a restores
        /// both. With no option the command only prints a message, still exits with 0, and leaves
        /// both settings changed.
        /// </summary>
        [Theory]
        [InlineData("-p", "STANDIN", "6101")]
        [InlineData("-n", "CHANGED", "9100")]
        [InlineData("-a", "STANDIN", "9100")]
        [InlineData("", "CHANGED", "6101")]
        public void DefaultRestoresTheChosenSettings(string option, string friendlyName, string port)
        {
            printer.State.Settings["device.friendly_name"] = "CHANGED";
            printer.State.Settings["ip.port"] = "6101";

            (string output, int code) = Cli.Run("default", printer.Address, option);

            Assert.Equal(0, code);
            Assert.Equal(option == "", output.Contains("Must specify printer, network, or all option."));
            // In the case without an option the expected values are the changed ones, so this
            // holds at once.
            printer.Eventually(() => printer.State.Settings["ip.port"] == port && printer.State.Settings["device.friendly_name"] == friendlyName);
        }

        [Fact]
        public void ClockSetsTheDateAndTimeGiven()
        {
            // The date and time are given as one argument and stored as separate rtc.date and
            // rtc.time settings.
            Assert.Equal(0, Cli.Run("clock", printer.Address, "-t", "03-01-1990 12:12:12").Code);

            printer.Eventually(() => printer.State.Settings["rtc.time"] == "12:12:12");
            Assert.Equal("03-01-1990", printer.State.Settings["rtc.date"]);
        }

        [Fact]
        public void SendSendsTextAndFilesInTheTransferEncoding()
        {
            using TempFolder folder = new TempFolder();
            // Six Cyrillic letters, which -e ASCII turns into six '?' characters.
            string file = folder.File("label.zpl", "^XA^FDПривет^FS^XZ");

            // The TCP: prefix is accepted in front of the address; a text argument is sent as a
            // format.
            Assert.Equal(0, Cli.Run("send", "TCP:" + printer.Address, "^XA^FDtext^FS^XZ").Code);
            Assert.Equal(0, Cli.Run("send", printer.Address, file, "-e", "ASCII").Code);

            printer.Eventually(() => printer.State.Formats.Count == 2);
            Assert.Equal(new[] { "^XA^FDtext^FS^XZ", "^XA^FD??????^FS^XZ" }, printer.State.Formats);
        }

        [Fact]
        public void SendPassesAFilesBytesUnchanged()
        {
            using TempFolder folder = new TempFolder();
            // 0xC3 followed by 0x28 is not valid UTF-8, so any text decoding on the way would
            // change these bytes.
            byte[] data = { (byte)'~', 0xFF, 0x00, 0xC3, 0x28 };
            string file = folder.File("font.bin", data);

            Assert.Equal(0, ReadOnlyFile.While(file, () => Cli.Run("send", printer.Address, file)).Code);

            // Received holds the raw bytes, and it must equal the file exactly, with nothing
            // added.
            printer.Eventually(() => printer.State.Received.Length >= data.Length);
            Assert.Equal(data, printer.State.Received.ToArray());
        }

        [Fact]
        public void SendJsonSetsAndReadsSettings()
        {
            // The first call sets the name, and its result is not checked.
            Cli.Run("sendJSON", printer.Address, "{}{\"device.friendly_name\":\"Front\"}");

            (string output, int code) = Cli.Run("sendJSON", "MULTICHANNEL_TCP:127.0.0.1:" + printer.RawPort + ":" + printer.StatusPort, "{}{\"device.friendly_name\":null}");

            Assert.Equal("{\"device.friendly_name\":\"Front\"}", output.Trim());
            Assert.Equal(0, code);
        }

        /// <summary>
        /// A Link-OS version of "?" is refused as not Link-OS, and the language "epl" as unknown;
        /// both exit with 1.
        /// </summary>
        [Theory]
        [InlineData("?", "zpl", "This operation requires a Link-OS printer.")]
        [InlineData("6.3", "epl", "Unknown printer language: 'epl'")]
        public void SendJsonRefusesPrintersItCannotUse(string linkOsVersion, string languages, string message)
        {
            printer.State.Settings["appl.link_os_version"] = linkOsVersion;
            printer.State.Settings["device.languages"] = languages;

            (string output, int code) = Cli.Run("sendJSON", printer.Address, "{}{\"device.friendly_name\":null}");

            Assert.Contains(message, output);
            Assert.Equal(1, code);
        }

        [Fact]
        public void PrinterThatDoesNotAnswerFailsTheCommand()
        {
            (string output, int code) = Cli.Run("status", "127.0.0.1:1");

            // Nothing listens on port 1, so the connection fails and the command exits with 1.
            Assert.Contains("Could not connect to 127.0.0.1:1", output);
            Assert.Equal(1, code);
        }

        /// <summary>
        /// device.languages decides the language, and calibration differs by language: ~JC in ZPL,
        /// the media.calibrate setting in line print.
        /// </summary>
        [Theory]
        [InlineData("hybrid_xml_zpl", PrinterLanguage.ZPL, "~JC")]
        [InlineData("line_print", PrinterLanguage.LINE_PRINT, "media.calibrate")]
        public void FactoryFindsTheLanguageAndCalibratesInIt(string languages, PrinterLanguage language, string calibration)
        {
            printer.State.Settings["device.languages"] = languages;
            Connection connection = new TcpConnection("127.0.0.1", printer.RawPort);
            connection.Open();
            try
            {
                ZebraPrinter zebraPrinter = ZebraPrinterFactory.GetInstance(connection);
                // ZebraPrinter converts to ToolsUtil, and Calibrate is called through that.
                ToolsUtil tools = zebraPrinter;
                tools.Calibrate();

                Assert.Equal(language, zebraPrinter.PrinterControlLanguage);
                Assert.Equal(6, ZebraPrinterFactory.CreateLinkOsPrinter(zebraPrinter).LinkOsInformation.Major);
                printer.Eventually(() => printer.State.Calibrations == 1);
                Assert.Contains(calibration, System.Text.Encoding.UTF8.GetString(printer.State.Received.ToArray()));
            }
            finally
            {
                // The connection is closed in finally, even when an assertion fails.
                connection.Close();
            }
        }
    }
}

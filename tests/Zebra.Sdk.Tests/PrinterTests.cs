using PrinterStandIn;
using Xunit;
using Zebra.Sdk.Comm;
using Zebra.Sdk.CommandLine.Internal;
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
        private readonly StandInPrinter printer = new StandInPrinter(PrinterState.Load(PrinterState.DefaultSettingsFile));
        private readonly string address;

        public PrinterTests()
        {
            printer.Start(0, 0);
            address = "127.0.0.1:" + printer.RawPort;
        }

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
                printer.State.Settings[fault.Split('=')[0]] = fault.Split('=')[1];
            }

            (string output, int code) = Run("status", address, option);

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
            Assert.Equal(0, Run("config", address, option).Item2);

            string[] expected = titles.Split(',');
            Eventually(() => printer.State.Labels.Count == expected.Length);
            Assert.Equal(expected, printer.State.Labels.Select(label => label.Split('\n')[0]));
            Assert.Equal(expected.Length.ToString(), printer.State.Settings["odometer.total_label_count"]);
        }

        [Theory]
        [InlineData("-p", 1, 0)]
        [InlineData("-n", 0, 1)]
        public void ResetRestartsThePrinterOrItsNetwork(string option, int restarts, int networkRestarts)
        {
            Assert.Equal(0, Run("reset", address, option).Item2);

            Eventually(() => printer.State.Restarts + printer.State.NetworkRestarts > 0);
            Assert.Equal(restarts, printer.State.Restarts);
            Assert.Equal(networkRestarts, printer.State.NetworkRestarts);
        }

        [Theory]
        [InlineData("-p", "STANDIN", "6101")]
        [InlineData("-n", "CHANGED", "9100")]
        [InlineData("-a", "STANDIN", "9100")]
        [InlineData("", "CHANGED", "6101")]
        public void DefaultRestoresTheChosenSettings(string option, string friendlyName, string port)
        {
            printer.State.Settings["device.friendly_name"] = "CHANGED";
            printer.State.Settings["ip.port"] = "6101";

            (string output, int code) = Run("default", address, option);

            Assert.Equal(0, code);
            Assert.Equal(option == "", output.Contains("Must specify printer, network, or all option."));
            Eventually(() => printer.State.Settings["ip.port"] == port && printer.State.Settings["device.friendly_name"] == friendlyName);
        }

        [Theory]
        [InlineData("03-01-1990 12:12:12", "03-01-1990", "12:12:12")]
        [InlineData("13:14:15", "01-01-2024", "13:14:15")]
        public void ClockSetsTheDateAndTimeGiven(string time, string date, string clock)
        {
            Assert.Equal(0, Run("clock", address, "-t", time).Item2);

            Eventually(() => printer.State.Settings["rtc.time"] == clock);
            Assert.Equal(date, printer.State.Settings["rtc.date"]);
        }

        [Fact]
        public void SendSendsTextAndFilesInTheTransferEncoding()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "^XA^FDПривет^FS^XZ");
            try
            {
                Assert.Equal(0, Run("send", "TCP:" + address, "^XA^FDtext^FS^XZ").Item2);
                Assert.Equal(0, Run("send", address, file, "-e", "ASCII").Item2);
            }
            finally
            {
                File.Delete(file);
            }

            Eventually(() => printer.State.Formats.Count == 2);
            Assert.Equal(new[] { "^XA^FDtext^FS^XZ", "^XA^FD??????^FS^XZ" }, printer.State.Formats);
        }

        [Fact]
        public void SendJsonSetsAndReadsSettings()
        {
            Run("sendJSON", address, "{}{\"device.friendly_name\":\"Front\"}");

            (string output, int code) = Run("sendJSON", "MULTICHANNEL_TCP:127.0.0.1:" + printer.RawPort + ":" + printer.StatusPort, "{}{\"device.friendly_name\":null}");

            Assert.Equal("{\"device.friendly_name\":\"Front\"}", output.Trim());
            Assert.Equal(0, code);
        }

        [Theory]
        [InlineData("?", "zpl", "This operation requires a Link-OS printer.")]
        [InlineData("6.3", "epl", "Unknown printer language: 'epl'")]
        public void SendJsonRefusesPrintersItCannotUse(string linkOsVersion, string languages, string message)
        {
            printer.State.Settings["appl.link_os_version"] = linkOsVersion;
            printer.State.Settings["device.languages"] = languages;

            (string output, int code) = Run("sendJSON", address, "{}{\"device.friendly_name\":null}");

            Assert.Contains(message, output);
            Assert.Equal(1, code);
        }

        [Fact]
        public void PrinterThatDoesNotAnswerFailsTheCommand()
        {
            (string output, int code) = Run("status", "127.0.0.1:1");

            Assert.Contains("Could not connect to 127.0.0.1:1", output);
            Assert.Equal(1, code);
        }

        [Theory]
        [InlineData("zpl", PrinterLanguage.ZPL, "~JC")]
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
                ToolsUtil tools = zebraPrinter;
                tools.Calibrate();

                Assert.Equal(language, zebraPrinter.PrinterControlLanguage);
                Assert.Equal(6, ZebraPrinterFactory.CreateLinkOsPrinter(zebraPrinter).LinkOsInformation.Major);
                Eventually(() => printer.State.Calibrations == 1);
                Assert.Contains(calibration, System.Text.Encoding.UTF8.GetString(printer.State.Received.ToArray()));
            }
            finally
            {
                connection.Close();
            }
        }

        [Fact]
        public void NonLinkOsPrinterGivesNoLinkOsPrinter()
        {
            printer.State.Settings.Remove("appl.link_os_version");
            Connection connection = new TcpConnection("127.0.0.1", printer.RawPort);
            connection.Open();
            try
            {
                Assert.Null(ZebraPrinterFactory.CreateLinkOsPrinter(ZebraPrinterFactory.GetInstance(connection)));
            }
            finally
            {
                connection.Close();
            }
        }

        private static (string, int) Run(params string[] args)
        {
            TextWriter oldOut = Console.Out;
            TextWriter oldError = Console.Error;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            Console.SetError(writer);
            try
            {
                ZebraCommandLine.Main(args.Where(arg => arg != "").ToArray());
                return (writer.ToString(), Environment.ExitCode);
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetError(oldError);
                Environment.ExitCode = 0;
            }
        }

        /// <summary>
        /// Waits up to two seconds for the stand-in to have handled what a command sent.
        /// </summary>
        private void Eventually(Func<bool> condition)
        {
            for (int i = 0; i < 40; i++)
            {
                lock (printer.State.SyncRoot)
                {
                    if (condition())
                    {
                        return;
                    }
                }
                Thread.Sleep(50);
            }
            lock (printer.State.SyncRoot)
            {
                Assert.True(condition());
            }
        }
    }
}

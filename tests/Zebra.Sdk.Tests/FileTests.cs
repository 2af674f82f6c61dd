using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using PrinterStandIn;
using Xunit;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Printer.Operations.Internal;

namespace Zebra.Sdk.Tests
{
    /// <summary>
    /// Files on the printer (store, ls, delete, get) through ZebraCommandLine.Main, against the printer
    /// stand-in on 127.0.0.1, and the CISDF header the files are stored with.
    /// </summary>
    [Collection("Console")]
    public class FileTests : IDisposable
    {
        private readonly StandInPrinter printer = new StandInPrinter(PrinterState.Load(PrinterState.DefaultSettingsFile));
        private readonly string folder = Directory.CreateTempSubdirectory("filetests").FullName;
        private readonly string address;

        public FileTests()
        {
            printer.State.FilesFolder = folder;
            printer.State.StoreFile("E:LABEL_ONE.ZPL", Encoding.UTF8.GetBytes("^XA^FDone^FS^XZ"));
            printer.State.StoreFile("E:ONE.ZPL", Encoding.UTF8.GetBytes("^XA^FDtwo^FS^XZ"));
            printer.State.StoreFile("R:LOGO.GRF", new byte[] { 0, 255, 1 });
            printer.Start(0, 0);
            address = "127.0.0.1:" + printer.RawPort;
        }

        public void Dispose()
        {
            printer.Dispose();
            Directory.Delete(folder, true);
        }

        [Theory]
        [InlineData("", "E:NEW.ZPL")]
        [InlineData("--name R:OTHER.ZPL", "R:OTHER.ZPL")]
        public void StoreKeepsTheLocalFileOnThePrinter(string option, string stored)
        {
            string path = Path.Combine(folder, "new.zpl");
            File.WriteAllText(path, "^XA^FDnew^FS^XZ");

            Assert.Equal(0, Run("store " + address + " " + path + " " + option).Item2);

            Eventually(() => printer.State.Files.ContainsKey(stored));
            Assert.Equal("^XA^FDnew^FS^XZ", Encoding.UTF8.GetString(printer.State.Files[stored]));
        }

        [Fact]
        public void LsListsTheMatchingFilesAsXml()
        {
            (string output, int code) = Run("ls " + address + " E:*.ZPL --xml");

            Assert.Equal("<PRINTER_FILES>\n  <FILE>E:LABEL_ONE.ZPL</FILE>\n  <FILE>E:ONE.ZPL</FILE>\n</PRINTER_FILES>\n", output.Replace("\r", ""));
            Assert.Equal(0, code);
        }

        [Theory]
        [InlineData("", "E:LABEL_ONE.ZPL,E:ONE.ZPL,R:LOGO.GRF")]
        [InlineData("E:*.ZPL", "E:LABEL_ONE.ZPL,E:ONE.ZPL")]
        [InlineData("ONE.ZPL", "E:ONE.ZPL")]
        [InlineData("*.GRF", "R:LOGO.GRF")]
        [InlineData("e:*.zpl", "")]
        [InlineData("E:ONE", "")]
        public void ListFilterMatchesDriveNameAndExtension(string filter, string expected)
        {
            Assert.Equal(expected, string.Join(",", PrinterUtil.ListFiles(address, filter)));
        }

        [Fact]
        public void DeleteVerboseListsWhatWent()
        {
            (string output, int code) = Run("delete " + address + " E:*.ZPL --verbose");

            Assert.Equal("Deleted 2 files:\n\tE:LABEL_ONE.ZPL\n\tE:ONE.ZPL\n", output.Replace("\r", ""));
            Assert.Equal(0, code);
            Assert.Equal(new[] { "R:LOGO.GRF" }, printer.State.Files.Keys);
        }

        [Theory]
        [InlineData("E:ONE.ZPL", "^XA^FDtwo^FS^XZ", 0)]
        [InlineData("E:NOPE.ZPL", "File not found on the printer: E:NOPE.ZPL\n", 1)]
        public void GetPrintsTheFile(string name, string expected, int exitCode)
        {
            (string output, int code) = Run("get " + address + " " + name);

            Assert.Equal(expected, output.Replace("\r", ""));
            Assert.Equal(exitCode, code);
        }

        [Fact]
        public void GetSavesTheBytesAsStored()
        {
            string saved = Path.Combine(folder, "saved.grf");

            Assert.Equal(0, Run("get " + address + " R:LOGO.GRF --save " + saved).Item2);

            Assert.Equal(new byte[] { 0, 255, 1 }, File.ReadAllBytes(saved));
        }

        [Theory]
        [InlineData("1234", "^XA^FDone^FS^XZ", 0)]
        [InlineData("wrong", "(530)", 1)]
        public void GetWithPasswordFetchesOverFtp(string password, string expected, int exitCode)
        {
            using Process ftp = Process.Start("/usr/bin/python3", new[] { "-m", "pyftpdlib", "-i", "127.0.0.1", "-p", "21", "-d", folder, "-u", "admin", "-P", "1234" });
            try
            {
                Eventually(() => { try { new TcpClient("127.0.0.1", 21).Dispose(); return true; } catch (SocketException) { return false; } });

                (string output, int code) = Run("get 127.0.0.1 E:LABEL_ONE.ZPL --password " + password);

                Assert.Contains(expected, output);
                Assert.Equal(exitCode, code);
            }
            finally
            {
                ftp.Kill();
                ftp.WaitForExit();
            }
        }

        [Theory]
        [InlineData(0x41, 3, "! CISDF\r\nE:CLIENTCERT.NRD\r\n3\r\n00C3\r\n")]
        [InlineData(0xFF, 300, "! CISDF\r\nE:CLIENTCERT.NRD\r\n300\r\n2AD4\r\n")]
        public void CisdfHeaderCarriesNameSizeAndChecksumAndLeavesTheStreamToSend(byte value, int count, string header)
        {
            MemoryStream stream = new MemoryStream(Enumerable.Repeat(value, count).ToArray());
            PrinterFileDescriptor descriptor = new PrinterFileDescriptor(stream, "E:CLIENTCERT.NRD", new PrinterFileMetadata(stream));

            Assert.Equal(header, FileWrapper.CreateCisdfHeader(descriptor));
            Assert.Equal(0, stream.Position);
        }

        private static (string, int) Run(string line)
        {
            TextWriter oldOut = Console.Out;
            TextWriter oldError = Console.Error;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            Console.SetError(writer);
            try
            {
                ZebraCommandLine.Main(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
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
        /// Waits up to two seconds for <paramref name="condition"/>, e.g. for the stand-in to have handled what a command sent.
        /// </summary>
        private void Eventually(Func<bool> condition)
        {
            for (int i = 0; i < 40 && !Locked(condition); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(Locked(condition));
        }

        private bool Locked(Func<bool> condition)
        {
            lock (printer.State.SyncRoot)
            {
                return condition();
            }
        }
    }
}

using System.Text;
using Xunit;
using Zebra.Sdk.Comm;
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
        private readonly StandIn printer = new StandIn();
        private readonly TempFolder folder = new TempFolder();

        public FileTests()
        {
            // This is set before any StoreFile call, so the seeded files land in the temporary
            // folder.
            printer.State.FilesFolder = folder.Path;
            printer.State.StoreFile("E:LABEL_ONE.ZPL", Encoding.UTF8.GetBytes("^XA^FDone^FS^XZ"));
            printer.State.StoreFile("E:ONE.ZPL", Encoding.UTF8.GetBytes("^XA^FDtwo^FS^XZ"));
            // The bytes 0 and 255 let the get tests show that binary content comes back unchanged.
            printer.State.StoreFile("R:LOGO.GRF", new byte[] { 0, 255, 1 });
        }

        public void Dispose()
        {
            printer.Dispose();
            folder.Dispose();
        }

        /// <summary>
        /// Without --name, the local new.zpl is stored as E:NEW.ZPL (drive E: and the name in upper
        /// case); with --name, the given name is used.
        /// </summary>
        [Theory]
        [InlineData("", "E:NEW.ZPL")]
        [InlineData("--name R:OTHER.ZPL", "R:OTHER.ZPL")]
        public void StoreKeepsTheLocalFileOnThePrinter(string option, string stored)
        {
            string path = folder.File("new.zpl", "^XA^FDnew^FS^XZ");

            Assert.Equal(0, Cli.Line("store " + printer.Address + " " + path + " " + option).Code);

            printer.Eventually(() => printer.State.Files.ContainsKey(stored));
            Assert.Equal("^XA^FDnew^FS^XZ", Encoding.UTF8.GetString(printer.State.Files[stored]));
        }

        [Fact]
        public void LsListsTheMatchingFilesAsXml()
        {
            (string output, int code) = Cli.Run("ls", printer.Address, "E:*.ZPL", "--xml");

            Assert.Equal("<PRINTER_FILES>\n  <FILE>E:LABEL_ONE.ZPL</FILE>\n  <FILE>E:ONE.ZPL</FILE>\n</PRINTER_FILES>\n", output.Replace("\r", ""));
            Assert.Equal(0, code);
        }

        /// <summary>
        /// Matching covers the whole name and is case-sensitive: "ONE.ZPL" without a drive matches
        /// E:ONE.ZPL but not E:LABEL_ONE.ZPL, a lower-case pattern matches nothing, and "E:ONE"
        /// without an extension matches nothing. An empty filter lists all three files.
        /// </summary>
        [Theory]
        [InlineData("", "E:LABEL_ONE.ZPL,E:ONE.ZPL,R:LOGO.GRF")]
        [InlineData("E:*.ZPL", "E:LABEL_ONE.ZPL,E:ONE.ZPL")]
        [InlineData("ONE.ZPL", "E:ONE.ZPL")]
        [InlineData("*.GRF", "R:LOGO.GRF")]
        [InlineData("e:*.zpl", "")]
        [InlineData("E:ONE", "")]
        public void ListFilterMatchesDriveNameAndExtension(string filter, string expected)
        {
            Assert.Equal(expected, string.Join(",", PrinterUtil.ListFiles(printer.Address, filter)));
        }

        [Fact]
        public void EachStoreFileUtilKeepsItsOwnPrinter()
        {
            using StandIn other = new StandIn();
            Connection first = new TcpConnection("127.0.0.1", printer.RawPort);
            Connection second = new TcpConnection("127.0.0.1", other.RawPort);
            first.Open();
            second.Open();
            try
            {
                StoreFileUtil firstUtil = new StoreFileUtil(first);
                // The second instance is only constructed; creating it must not change which
                // printer firstUtil lists.
                new StoreFileUtil(second);

                Assert.Equal(new[] { "R:LOGO.GRF" }, firstUtil.ListFiles("*.GRF"));
            }
            finally
            {
                // Both connections are closed in finally so a failed assertion leaves no open
                // sockets.
                first.Close();
                second.Close();
            }
        }

        [Fact]
        public void DeleteVerboseListsWhatWent()
        {
            (string output, int code) = Cli.Run("delete", printer.Address, "E:*.ZPL", "--verbose");

            // --verbose prints the count and then each deleted name on its own tab-indented line.
            Assert.Equal("Deleted 2 files:\n\tE:LABEL_ONE.ZPL\n\tE:ONE.ZPL\n", output.Replace("\r", ""));
            Assert.Equal(0, code);
            Assert.Equal(new[] { "R:LOGO.GRF" }, printer.State.Files.Keys);
        }

        /// <summary>
        /// get writes the file's content to the output; a missing file gives a message and exit
        /// code 1.
        /// </summary>
        [Theory]
        [InlineData("E:ONE.ZPL", "^XA^FDtwo^FS^XZ", 0)]
        [InlineData("E:NOPE.ZPL", "File not found on the printer: E:NOPE.ZPL\n", 1)]
        public void GetPrintsTheFile(string name, string expected, int exitCode)
        {
            (string output, int code) = Cli.Run("get", printer.Address, name);

            Assert.Equal(expected, output.Replace("\r", ""));
            Assert.Equal(exitCode, code);
        }

        [Fact]
        public void GetSavesTheBytesAsStored()
        {
            string saved = Path.Combine(folder.Path, "saved.grf");

            Assert.Equal(0, Cli.Run("get", printer.Address, "R:LOGO.GRF", "--save", saved).Code);

            // The stored bytes 0, 255, 1 come back byte for byte.
            Assert.Equal(new byte[] { 0, 255, 1 }, File.ReadAllBytes(saved));
        }

        /// <summary>
        /// The code fetches over FTP from port 21 of the printer's host.
        /// </summary>
        [Theory]
        [InlineData("1234", "^XA^FDone^FS^XZ", 0)]
        [InlineData("wrong", "(530)", 1)]
        public void GetWithPasswordFetchesOverFtp(string password, string expected, int exitCode)
        {
            using FtpServer ftp = new FtpServer(folder.Path, "admin", "1234", 21);

            (string output, int code) = Cli.Run("get", "127.0.0.1", "E:LABEL_ONE.ZPL", "--password", password);

            // The right password returns the seeded E:LABEL_ONE.ZPL content from the folder the
            // FTP server serves; a wrong one shows FTP's 530 not-logged-in code and exits with 1.
            Assert.Contains(expected, output);
            Assert.Equal(exitCode, code);
        }

        [Fact]
        public void CisdfHeaderCarriesNameSizeAndChecksumAndLeavesTheStreamToSend()
        {
            // 300 bytes of 0xFF sum to 76500, which is 0x12AD4; the expected checksum 2AD4 is its
            // low 16 bits in hex.
            MemoryStream stream = new MemoryStream(Enumerable.Repeat((byte)0xFF, 300).ToArray());
            PrinterFileDescriptor descriptor = new PrinterFileDescriptor(stream, "E:CLIENTCERT.NRD", new PrinterFileMetadata(stream));

            Assert.Equal("! CISDF\r\nE:CLIENTCERT.NRD\r\n300\r\n2AD4\r\n", FileWrapper.CreateCisdfHeader(descriptor));
            // The stream must be back at 0 so the file body can still be sent after the header.
            Assert.Equal(0, stream.Position);
        }
    }
}

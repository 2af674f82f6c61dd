/*
 * Each test saves the StandIn printer's settings and files through the command line as a backup or
 * profile, alters the printer with Change, then loads the saved file back or mirrors it to an FTP
 * folder. Because the printer applies what it receives on its own threads, results are polled with
 * Eventually. xUnit builds a new instance for each test, so every test gets its own printer seeded
 * with the same three files and its own temp folder, both released in Dispose.
 */
using System.Text;
using Xunit;

namespace Zebra.Sdk.Tests
{
    /// <summary>
    /// Backups and profiles (backup, loadbackup, profile, loadprofile, mirror) through ZebraCommandLine.Main,
    /// against the printer stand-in on 127.0.0.1 and, for the mirror, pyftpdlib on a free port of 127.0.0.1.
    /// </summary>
    [Collection("Console")]
    public class ProfileTests : IDisposable
    {
        private readonly StandIn printer = new StandIn();
        private readonly TempFolder folder = new TempFolder();

        public ProfileTests()
        {
            printer.State.StoreFile("E:LABEL.ZPL", Encoding.UTF8.GetBytes("^XA^FDone^FS^XZ"));
            // The bytes 0, 255 and a double quote check that binary content comes back byte for
            // byte rather than through a text encoding.
            printer.State.StoreFile("R:LOGO.GRF", new byte[] { 0, 255, (byte)'"', 1 });
            printer.State.StoreFile("E:CLIENTCERT.NRD", Encoding.UTF8.GetBytes("cert"));
        }

        public void Dispose()
        {
            printer.Dispose();
            folder.Dispose();
        }

        [Fact]
        public void LoadBackupRestoresSettingsAndFiles()
        {
            string backup = Path.Combine(folder.Path, "printer.zip");
            Assert.Equal(0, Cli.Run("backup", printer.Address, backup).Code);
            Change();

            Assert.Equal(("", 0), Cli.Run("loadbackup", printer.Address, backup));

            // E:OTHER.ZPL, added by Change, must be gone, and the friendly name must be back to
            // STANDIN from CHANGED.
            printer.Eventually(() => Files() == "E:CLIENTCERT.NRD,E:LABEL.ZPL,R:LOGO.GRF" && printer.State.Settings["device.friendly_name"] == "STANDIN");
            Assert.Equal("^XA^FDone^FS^XZ", Encoding.UTF8.GetString(printer.State.Files["E:LABEL.ZPL"]));
            Assert.Equal(new byte[] { 0, 255, (byte)'"', 1 }, printer.State.Files["R:LOGO.GRF"]);
        }

        /// <summary>
        /// The options differ only in which files loadprofile removes: -n keeps E:OTHER.ZPL, -c
        /// deletes it but keeps E:CLIENTCERT.NRD, and -a deletes both, while the label and logo
        /// stay in every case.
        /// </summary>
        [Theory]
        [InlineData("-n", "E:CLIENTCERT.NRD,E:LABEL.ZPL,E:OTHER.ZPL,R:LOGO.GRF")]
        [InlineData("-c", "E:CLIENTCERT.NRD,E:LABEL.ZPL,R:LOGO.GRF")]
        [InlineData("-a", "E:LABEL.ZPL,R:LOGO.GRF")]
        public void LoadProfileDeletesFilesAsTheOptionSays(string option, string files)
        {
            string profile = Path.Combine(folder.Path, "printer.zprofile");
            Assert.Equal(0, Cli.Run("profile", printer.Address, profile).Code);
            Change();

            Assert.Equal(("", 0), Cli.Run("loadprofile", printer.Address, profile, option));

            printer.Eventually(() => Files() == files && printer.State.Settings["device.friendly_name"] == "STANDIN");
            Assert.Equal("^XA^FDone^FS^XZ", Encoding.UTF8.GetString(printer.State.Files["E:LABEL.ZPL"]));
        }

        /// <summary>
        /// A text file that is not a zip and an empty zip must both fail with exit code 1 and leave
        /// the printer's three seeded files in place. The empty zip is written by opening the file
        /// in Create mode and disposing it at once.
        /// </summary>
        [Theory]
        [InlineData("not a zip", "other.zip is not a backup or profile: ")]
        [InlineData(null, "is not a backup or profile: it holds no settings.txt")]
        public void LoadBackupRefusesAFileThatIsNoBackup(string contents, string error)
        {
            string path = Path.Combine(folder.Path, "other.zip");
            if (contents != null)
            {
                File.WriteAllText(path, contents);
            }
            else
            {
                System.IO.Compression.ZipFile.Open(path, System.IO.Compression.ZipArchiveMode.Create).Dispose();
            }

            (string output, int code) = Cli.Run("loadbackup", printer.Address, path);

            Assert.Contains(error, output);
            Assert.Equal(1, code);
            Assert.Equal("E:CLIENTCERT.NRD,E:LABEL.ZPL,R:LOGO.GRF", Files());
        }

        /// <summary>
        /// With the right password nothing is printed, and settings.txt plus files/E/LABEL.ZPL land
        /// in the FTP folder. With a wrong one the 530 error is printed, yet the exit code stays 0
        /// and neither file is written.
        /// </summary>
        [Theory]
        [InlineData("secret", "")]
        [InlineData("wrong", "Could not send settings.txt: The remote server returned an error: (530) Not logged in.\n")]
        public void MirrorSendsTheProfilesPartsOverFtp(string password, string expected)
        {
            string profile = Path.Combine(folder.Path, "printer.zprofile");
            Assert.Equal(0, Cli.Run("profile", printer.Address, profile).Code);
            string mirror = Directory.CreateDirectory(Path.Combine(folder.Path, "mirror")).FullName;
            using FtpServer ftp = new FtpServer(mirror, "mirror", "secret", writable: true);

            (string output, int code) = Cli.Run("mirror", "127.0.0.1:" + ftp.Port, profile, "-u", "mirror", "-p", password);

            // Carriage returns are removed so the expected text, written with \n only, matches
            // whatever line ending was printed.
            Assert.Equal(expected, output.Replace("\r", ""));
            Assert.Equal(0, code);
            Assert.Equal(password == "secret", File.Exists(Path.Combine(mirror, "files/E/LABEL.ZPL")));
            Assert.Equal(password == "secret", File.Exists(Path.Combine(mirror, "settings.txt")));
        }

        /// <summary>
        /// Changes a setting and a file, and adds a file.
        /// </summary>
        private void Change()
        {
            // Taking the state's lock makes the three changes appear together to the printer's
            // threads and to Eventually, which checks under the same lock.
            lock (printer.State.SyncRoot)
            {
                printer.State.Settings["device.friendly_name"] = "CHANGED";
                printer.State.StoreFile("E:LABEL.ZPL", Encoding.UTF8.GetBytes("changed"));
                printer.State.StoreFile("E:OTHER.ZPL", Encoding.UTF8.GetBytes("other"));
            }
        }

        private string Files()
        {
            // Ordinal order keeps the joined list independent of culture, e.g.
            // "E:CLIENTCERT.NRD,E:LABEL.ZPL,R:LOGO.GRF".
            return string.Join(",", printer.State.Files.Keys.Order(StringComparer.Ordinal));
        }
    }
}

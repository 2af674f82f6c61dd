using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using PrinterStandIn;
using Xunit;
using Zebra.Sdk.CommandLine.Internal;

namespace Zebra.Sdk.Tests
{
    /// <summary>
    /// Backups and profiles (backup, loadbackup, profile, loadprofile, mirror) through ZebraCommandLine.Main,
    /// against the printer stand-in on 127.0.0.1 and, for the mirror, pyftpdlib on a free port of 127.0.0.1.
    /// </summary>
    [Collection("Console")]
    public class ProfileTests : IDisposable
    {
        private readonly StandInPrinter printer = new StandInPrinter(PrinterState.Load(PrinterState.DefaultSettingsFile));
        private readonly string folder = Directory.CreateTempSubdirectory("profiletests").FullName;
        private readonly string address;

        public ProfileTests()
        {
            printer.State.StoreFile("E:LABEL.ZPL", Encoding.UTF8.GetBytes("^XA^FDone^FS^XZ"));
            printer.State.StoreFile("R:LOGO.GRF", new byte[] { 0, 255, (byte)'"', 1 });
            printer.State.StoreFile("E:CLIENTCERT.NRD", Encoding.UTF8.GetBytes("cert"));
            printer.Start(0, 0);
            address = "127.0.0.1:" + printer.RawPort;
        }

        public void Dispose()
        {
            printer.Dispose();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void LoadBackupRestoresSettingsAndFiles()
        {
            string backup = Path.Combine(folder, "printer.zip");
            Assert.Equal(0, Run("backup " + address + " " + backup).Item2);
            Change();

            Assert.Equal(("", 0), Run("loadbackup " + address + " " + backup));

            Eventually(() => Files() == "E:CLIENTCERT.NRD,E:LABEL.ZPL,R:LOGO.GRF" && printer.State.Settings["device.friendly_name"] == "STANDIN");
            Assert.Equal("^XA^FDone^FS^XZ", Encoding.UTF8.GetString(printer.State.Files["E:LABEL.ZPL"]));
            Assert.Equal(new byte[] { 0, 255, (byte)'"', 1 }, printer.State.Files["R:LOGO.GRF"]);
        }

        [Theory]
        [InlineData("-n", "E:CLIENTCERT.NRD,E:LABEL.ZPL,E:OTHER.ZPL,R:LOGO.GRF")]
        [InlineData("-c", "E:CLIENTCERT.NRD,E:LABEL.ZPL,R:LOGO.GRF")]
        [InlineData("-a", "E:LABEL.ZPL,R:LOGO.GRF")]
        public void LoadProfileDeletesFilesAsTheOptionSays(string option, string files)
        {
            string profile = Path.Combine(folder, "printer.zprofile");
            Assert.Equal(0, Run("profile " + address + " " + profile).Item2);
            Change();

            Assert.Equal(("", 0), Run("loadprofile " + address + " " + profile + " " + option));

            Eventually(() => Files() == files && printer.State.Settings["device.friendly_name"] == "STANDIN");
            Assert.Equal("^XA^FDone^FS^XZ", Encoding.UTF8.GetString(printer.State.Files["E:LABEL.ZPL"]));
        }

        [Theory]
        [InlineData("not a zip", "other.zip is not a backup or profile: ")]
        [InlineData(null, "is not a backup or profile: it holds no settings.txt")]
        public void LoadBackupRefusesAFileThatIsNoBackup(string contents, string error)
        {
            string path = Path.Combine(folder, "other.zip");
            if (contents != null)
            {
                File.WriteAllText(path, contents);
            }
            else
            {
                System.IO.Compression.ZipFile.Open(path, System.IO.Compression.ZipArchiveMode.Create).Dispose();
            }

            (string output, int code) = Run("loadbackup " + address + " " + path);

            Assert.Contains(error, output);
            Assert.Equal(1, code);
            Assert.Equal("E:CLIENTCERT.NRD,E:LABEL.ZPL,R:LOGO.GRF", Files());
        }

        [Theory]
        [InlineData("secret", "")]
        [InlineData("wrong", "Could not send settings.txt: The remote server returned an error: (530) Not logged in.\n")]
        public void MirrorSendsTheProfilesPartsOverFtp(string password, string expected)
        {
            string profile = Path.Combine(folder, "printer.zprofile");
            Assert.Equal(0, Run("profile " + address + " " + profile).Item2);
            string mirror = Directory.CreateDirectory(Path.Combine(folder, "mirror")).FullName;
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            using Process ftp = Process.Start("/usr/bin/python3", new[] { "-m", "pyftpdlib", "-i", "127.0.0.1", "-p", port.ToString(), "-w", "-d", mirror, "-u", "mirror", "-P", "secret" });
            try
            {
                Eventually(() => { try { new TcpClient("127.0.0.1", port).Dispose(); return true; } catch (SocketException) { return false; } });

                (string output, int code) = Run("mirror 127.0.0.1:" + port + " " + profile + " -u mirror -p " + password);

                Assert.Equal(expected, output.Replace("\r", ""));
                Assert.Equal(0, code);
                Assert.Equal(password == "secret", File.Exists(Path.Combine(mirror, "files/E/LABEL.ZPL")));
                Assert.Equal(password == "secret", File.Exists(Path.Combine(mirror, "settings.txt")));
            }
            finally
            {
                ftp.Kill();
                ftp.WaitForExit();
            }
        }

        /// <summary>
        /// Changes a setting and a file, and adds a file.
        /// </summary>
        private void Change()
        {
            lock (printer.State.SyncRoot)
            {
                printer.State.Settings["device.friendly_name"] = "CHANGED";
                printer.State.StoreFile("E:LABEL.ZPL", Encoding.UTF8.GetBytes("changed"));
                printer.State.StoreFile("E:OTHER.ZPL", Encoding.UTF8.GetBytes("other"));
            }
        }

        private string Files()
        {
            return string.Join(",", printer.State.Files.Keys.Order(StringComparer.Ordinal));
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

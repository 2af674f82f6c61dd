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
    /// The command line as the program runs it. Console and Environment.ExitCode belong to the
    /// process: a test class that uses this is in the "Console" collection, so it never runs in
    /// parallel with another that does.
    /// </summary>
    internal static class Cli
    {
        /// <summary>
        /// Runs ZebraCommandLine.Main with <paramref name="args"/>, empty ones left out; returns what
        /// it wrote to standard output and error, and its exit code.
        /// </summary>
        public static (string Output, int Code) Run(params string[] args)
        {
            return Capture(() => ZebraCommandLine.Main(args.Where(arg => arg != "").ToArray()));
        }

        /// <summary>
        /// <see cref="Run"/> with the words of <paramref name="line"/>.
        /// </summary>
        public static (string Output, int Code) Line(string line)
        {
            return Run(line.Split(' '));
        }

        /// <summary>
        /// Runs <paramref name="action"/> with standard output and error captured and, when
        /// <paramref name="input"/> is given, standard input read from it; returns the output and
        /// Environment.ExitCode, which is 0 before and after.
        /// </summary>
        public static (string Output, int Code) Capture(Action action, string input = null)
        {
            TextWriter oldOut = Console.Out;
            TextWriter oldError = Console.Error;
            TextReader oldIn = Console.In;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            Console.SetError(writer);
            if (input != null)
            {
                Console.SetIn(new StringReader(input));
            }
            Environment.ExitCode = 0;
            try
            {
                action();
                return (writer.ToString(), Environment.ExitCode);
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetError(oldError);
                Console.SetIn(oldIn);
                Environment.ExitCode = 0;
            }
        }
    }

    /// <summary>
    /// A stand-in printer with the default settings, listening on free ports of 127.0.0.1 from its
    /// creation until Dispose.
    /// </summary>
    internal sealed class StandIn : StandInPrinter
    {
        public StandIn() : base(PrinterState.Load(PrinterState.DefaultSettingsFile))
        {
            Start(0, 0);
        }

        /// <summary>
        /// The raw port's address, "127.0.0.1:port".
        /// </summary>
        public string Address => "127.0.0.1:" + RawPort;

        /// <summary>
        /// Waits for <paramref name="condition"/>, checked under the state's lock: the stand-in
        /// handles what a command sent on its own threads, in no time the code promises. Fails when
        /// it does not hold within ten seconds.
        /// </summary>
        public void Eventually(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            bool holds;
            while (!(holds = Holds(condition)) && watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                Thread.Sleep(50);
            }
            Assert.True(holds);
        }

        private bool Holds(Func<bool> condition)
        {
            lock (State.SyncRoot)
            {
                return condition();
            }
        }
    }

    /// <summary>
    /// An FTP server, Debian's python3-pyftpdlib, on 127.0.0.1 serving a folder to one user, from its
    /// creation until Dispose.
    /// </summary>
    internal sealed class FtpServer : IDisposable
    {
        private readonly Process process;

        /// <summary>
        /// Starts the server on <paramref name="port"/> (0: a free one), <paramref name="writable"/>
        /// or not, and waits until it takes connections.
        /// </summary>
        public FtpServer(string folder, string user, string password, int port = 0, bool writable = false)
        {
            Port = port == 0 ? Ports.Free() : port;
            List<string> args = new List<string> { "-m", "pyftpdlib", "-i", "127.0.0.1", "-p", Port.ToString(), "-d", folder, "-u", user, "-P", password };
            if (writable)
            {
                args.Add("-w");
            }
            process = Process.Start("/usr/bin/python3", args);
            try
            {
                Stopwatch watch = Stopwatch.StartNew();
                while (!TakesConnections())
                {
                    Assert.False(process.HasExited, "pyftpdlib ended");
                    Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "pyftpdlib takes no connections");
                    Thread.Sleep(50);
                }
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// The port the server listens on.
        /// </summary>
        public int Port { get; }

        private bool TakesConnections()
        {
            try
            {
                new TcpClient("127.0.0.1", Port).Dispose();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.WaitForExit();
            process.Dispose();
        }
    }

    /// <summary>
    /// A new folder under the temp folder, deleted with what it holds on Dispose.
    /// </summary>
    internal sealed class TempFolder : IDisposable
    {
        public string Path { get; } = Directory.CreateTempSubdirectory("zebratests").FullName;

        /// <summary>
        /// Writes <paramref name="contents"/> to the file <paramref name="name"/> in the folder; returns its path.
        /// </summary>
        public string File(string name, byte[] contents)
        {
            string path = System.IO.Path.Combine(Path, name);
            System.IO.File.WriteAllBytes(path, contents);
            return path;
        }

        /// <summary>
        /// <see cref="File(string, byte[])"/> with <paramref name="contents"/> in UTF-8.
        /// </summary>
        public string File(string name, string contents)
        {
            return File(name, Encoding.UTF8.GetBytes(contents));
        }

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }

    /// <summary>
    /// Ports of 127.0.0.1.
    /// </summary>
    internal static class Ports
    {
        /// <summary>
        /// A port nothing listens on at the time of the call.
        /// </summary>
        public static int Free()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// A file no one may write to, not even root: read-only and, where the file system has it, the
    /// immutable attribute.
    /// </summary>
    internal static class ReadOnlyFile
    {
        /// <summary>
        /// Returns what <paramref name="action"/> returns, run while <paramref name="path"/> is read-only.
        /// </summary>
        public static T While<T>(string path, Func<T> action)
        {
            File.SetAttributes(path, FileAttributes.ReadOnly);
            Process.Start("chattr", new[] { "+i", path }).WaitForExit();
            try
            {
                return action();
            }
            finally
            {
                Process.Start("chattr", new[] { "-i", path }).WaitForExit();
            }
        }
    }
}

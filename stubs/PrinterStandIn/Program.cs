// Stands in for the printer device: runs the stand-in printer until Ctrl+C.
namespace PrinterStandIn
{
    /// <summary>
    /// <c>PrinterStandIn [--raw-port N] [--status-port N] [--settings FILE] [--discovery-port N]
    /// [--discovery-address A] [--files DIR]</c>: listens on 127.0.0.1 (ports 9100 and 9200 unless
    /// given; 0 takes a free port) and prints what it receives; with a discovery port it also answers
    /// discovery requests there, on 127.0.0.1 or the loopback address A; with DIR (created if missing)
    /// it also keeps its files there, each under its printer name.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int rawPort = 9100;
            int statusPort = 9200;
            string settings = PrinterState.DefaultSettingsFile;
            int discoveryPort = -1;
            System.Net.IPAddress discoveryAddress = System.Net.IPAddress.Loopback;
            string filesFolder = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--raw-port": rawPort = int.Parse(args[i + 1]); break;
                    case "--status-port": statusPort = int.Parse(args[i + 1]); break;
                    case "--settings": settings = args[i + 1]; break;
                    case "--discovery-port": discoveryPort = int.Parse(args[i + 1]); break;
                    case "--discovery-address": discoveryAddress = System.Net.IPAddress.Parse(args[i + 1]); break;
                    case "--files": filesFolder = Directory.CreateDirectory(args[i + 1]).FullName; break;
                    default:
                        Console.Error.WriteLine("usage: PrinterStandIn [--raw-port N] [--status-port N] [--settings FILE] [--discovery-port N] [--discovery-address A] [--files DIR]");
                        return 2;
                }
            }

            using ManualResetEventSlim done = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; done.Set(); };
            using StandInPrinter printer = new StandInPrinter(PrinterState.Load(settings), Console.Out);
            printer.State.FilesFolder = filesFolder;
            printer.Start(rawPort, statusPort);
            Console.WriteLine($"Printer stand-in on 127.0.0.1: raw port {printer.RawPort}, status port {printer.StatusPort} (Ctrl+C stops)");
            using DiscoveryResponder discovery = new DiscoveryResponder(printer.State, printer.RawPort, Console.Out);
            if (discoveryPort >= 0)
            {
                discovery.Start(discoveryAddress, discoveryPort);
                Console.WriteLine($"Answering discovery on {discoveryAddress}:{discovery.Port} (UDP)");
            }
            done.Wait();
            return 0;
        }
    }
}

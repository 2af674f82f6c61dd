// Stand-in for the restaurant back-office REST server (it can't be had here): start it over
// HTTPS on 127.0.0.1 and point the plug-in's IikoAddresServer setting at it.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace BackOfficeStandIn
{
    /// <summary>
    /// Starts the stand-in: --cert FILE and --key FILE (PEM certificate for 127.0.0.1 and its key,
    /// as make-cert.sh writes them), --port N (8443), --login L (admin), --password P (admin),
    /// --entities FILE (entities.json beside the program); runs until stopped (Ctrl+C).
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Entry point.
        /// </summary>
        public static int Main(string[] args)
        {
            var port = 8443;
            string cert = null;
            string key = null;
            var login = "admin";
            var password = "admin";
            var entities = Path.Combine(AppContext.BaseDirectory, "entities.json");
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--login": login = args[i + 1]; break;
                    case "--password": password = args[i + 1]; break;
                    case "--entities": entities = args[i + 1]; break;
                    case "--cert": cert = args[i + 1]; break;
                    case "--key": key = args[i + 1]; break;
                    default:
                        Console.Error.WriteLine("unknown option " + args[i]);
                        return 2;
                }
            }

            if (cert == null || key == null)
            {
                Console.Error.WriteLine("--cert and --key are needed (stubs/BackOfficeStandIn/make-cert.sh makes them)");
                return 2;
            }

            using (var server = new BackOfficeServer(login, password, BackOfficeServer.LoadEntities(entities), Console.Out))
            {
                server.Start(port, X509Certificate2.CreateFromPemFile(cert, key));
                Console.WriteLine($"Back-office stand-in on {server.BaseAddress} (login {login}); Ctrl+C stops it.");
                server.WaitForShutdown();
            }
            return 0;
        }
    }
}

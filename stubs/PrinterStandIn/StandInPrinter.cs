// Stands in for the printer device: listens on 127.0.0.1 like a network printer's ports.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;

namespace PrinterStandIn
{
    /// <summary>
    /// The stand-in printer: a printing (raw) port and a status port on 127.0.0.1, each connection
    /// served by its own <see cref="PrinterProtocol"/> over one shared <see cref="PrinterState"/>.
    /// </summary>
    public partial class StandInPrinter : IDisposable
    {
        private readonly CancellationTokenSource stopping = new CancellationTokenSource();
        private readonly ConcurrentDictionary<TcpClient, bool> clients = new ConcurrentDictionary<TcpClient, bool>();
        private readonly List<TcpListener> listeners = new List<TcpListener>();
        private readonly TextWriter log;

        /// <summary>
        /// What the printer holds.
        /// </summary>
        public PrinterState State { get; }

        /// <summary>
        /// The printing port, once started.
        /// </summary>
        public int RawPort { get; private set; }

        /// <summary>
        /// The status port, once started.
        /// </summary>
        public int StatusPort { get; private set; }

        /// <summary>
        /// Creates a printer over <paramref name="state"/>; what it prints goes to <paramref name="log"/> when given.
        /// </summary>
        public StandInPrinter(PrinterState state, TextWriter log = null)
        {
            State = state;
            this.log = log;
            AttachDevice();
        }

        /// <summary>
        /// Starts listening on 127.0.0.1; a port of 0 takes any free port.
        /// </summary>
        public void Start(int rawPort, int statusPort)
        {
            RawPort = Listen(rawPort, true);
            StatusPort = Listen(statusPort, false);
        }

        private int Listen(int port, bool printingChannel)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            listeners.Add(listener);
            _ = AcceptAsync(listener, printingChannel);
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private async Task AcceptAsync(TcpListener listener, bool printingChannel)
        {
            try
            {
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync(stopping.Token);
                    _ = ServeAsync(client, new PrinterProtocol(State, printingChannel, log));
                }
            }
            catch (Exception e) when (e is OperationCanceledException || e is SocketException || e is ObjectDisposedException)
            {
            }
        }

        private async Task ServeAsync(TcpClient client, PrinterProtocol protocol)
        {
            clients[client] = true;
            try
            {
                NetworkStream stream = client.GetStream();
                byte[] buffer = new byte[8192];
                int count;
                while ((count = await stream.ReadAsync(buffer, stopping.Token)) > 0)
                {
                    byte[] reply = protocol.Receive(buffer, count);
                    if (reply.Length > 0)
                    {
                        await stream.WriteAsync(reply, stopping.Token);
                    }
                }
            }
            catch (Exception e) when (e is OperationCanceledException || e is IOException || e is ObjectDisposedException)
            {
            }
            finally
            {
                clients.TryRemove(client, out _);
                client.Close();
            }
        }

        /// <summary>
        /// Stops listening and drops the open connections.
        /// </summary>
        public void Dispose()
        {
            stopping.Cancel();
            listeners.ForEach(listener => listener.Stop());
            foreach (TcpClient client in clients.Keys)
            {
                client.Close();
            }
        }
    }
}

// Stands in for the printer device's network discovery: answers discovery requests on a UDP port of
// a loopback address, from the printer's settings.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace PrinterStandIn
{
    /// <summary>
    /// Answers each discovery request (the bytes 1, 1) with a reply: the bytes 1, 2, then per field
    /// a name length byte, the ASCII name, a two-byte big-endian value length and the UTF-8 value.
    /// </summary>
    public class DiscoveryResponder : IDisposable
    {
        private static readonly (string Field, string Setting)[] SettingFields =
        {
            ("SYSTEM_NAME", "device.friendly_name"),
            ("MODEL", "device.product_name"),
            ("SERIAL_NUMBER", "device.unique_id"),
            ("FIRMWARE_VER", PrinterState.FirmwareSetting),
            ("HARDWARE_ADDRESS", "network.hardware_address"),
        };

        private readonly PrinterState state;
        private readonly int rawPort;
        private readonly TextWriter log;
        private Socket socket;

        /// <summary>
        /// The UDP port it answers on, once started.
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// Answers from <paramref name="state"/>, reporting <paramref name="rawPort"/> as the printing port.
        /// </summary>
        public DiscoveryResponder(PrinterState state, int rawPort, TextWriter log = null)
        {
            this.state = state;
            this.rawPort = rawPort;
            this.log = log;
        }

        /// <summary>
        /// Starts answering on <paramref name="address"/> (a loopback address) and
        /// <paramref name="port"/> (0 takes a free port).
        /// </summary>
        public void Start(IPAddress address, int port)
        {
            if (!IPAddress.IsLoopback(address))
            {
                throw new ArgumentException($"{address} is not a loopback address");
            }
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.Bind(new IPEndPoint(address, port));
            Port = ((IPEndPoint)socket.LocalEndPoint).Port;
            // Its own thread, so that it answers however busy the thread pool is.
            new Thread(Answer) { IsBackground = true }.Start();
        }

        private void Answer()
        {
            byte[] buffer = new byte[512];
            try
            {
                while (true)
                {
                    EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                    int count = socket.ReceiveFrom(buffer, ref sender);
                    if (count == 2 && buffer[0] == 1 && buffer[1] == 1)
                    {
                        log?.WriteLine($"Discovery request from {sender}");
                        socket.SendTo(Reply(), sender);
                    }
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
            }
        }

        private byte[] Reply()
        {
            List<(string Field, string Value)> fields = new List<(string Field, string Value)>();
            lock (state.SyncRoot)
            {
                foreach ((string field, string setting) in SettingFields)
                {
                    if (state.Settings.TryGetValue(setting, out string value))
                    {
                        fields.Add((field, value));
                    }
                }
            }
            fields.Add(("PORT_NUMBER", rawPort.ToString()));

            MemoryStream reply = new MemoryStream();
            reply.Write(new byte[] { 1, 2 });
            foreach ((string field, string value) in fields)
            {
                byte[] name = Encoding.ASCII.GetBytes(field);
                byte[] data = Encoding.UTF8.GetBytes(value);
                reply.WriteByte((byte)name.Length);
                reply.Write(name);
                reply.Write(new byte[] { (byte)(data.Length >> 8), (byte)data.Length });
                reply.Write(data);
            }
            return reply.ToArray();
        }

        /// <summary>
        /// Stops answering.
        /// </summary>
        public void Dispose()
        {
            socket?.Close();
        }
    }
}

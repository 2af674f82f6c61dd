using Zebra.Sdk.Comm.Internal;

namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// A TCP connection to a device's status port, which answers status and settings queries while
    /// the printing port is busy.
    /// </summary>
    public class TcpStatusConnection : ConnectionStatusA
    {
        /// <summary>
        /// The status port a connection string without a port uses.
        /// </summary>
        internal static readonly int DEFAULT_STATUS_TCP_PORT = 9200;

        private readonly string address;
        private readonly int port;

        /// <summary>
        /// Creates a status connection to <paramref name="address"/> (an IP address or a host name) on <paramref name="port"/>.
        /// </summary>
        public TcpStatusConnection(string address, int port)
        {
            this.address = address;
            this.port = port;
            zebraConnector = new TcpZebraConnectorImpl(address, port);
        }

        /// <summary>
        /// Creates a status connection from a connection string <c>TCP_STATUS:host[:port]</c> (the port defaults to 9200).
        /// </summary>
        /// <exception cref="NotMyConnectionDataException">If the string has another form.</exception>
        protected TcpStatusConnection(ConnectionInfo connectionInfo)
            : this(TcpConnection.ParseAddress(connectionInfo, "TCP_STATUS", true, DEFAULT_STATUS_TCP_PORT, out int port), port)
        {
        }

        /// <summary>
        /// Returns <c>host:port</c>.
        /// </summary>
        public override string SimpleConnectionName => address + ":" + port;

        /// <summary>
        /// Returns <c>TCP_STATUS:host:port</c>.
        /// </summary>
        public override string ToString()
        {
            return "TCP_STATUS:" + SimpleConnectionName;
        }
    }
}

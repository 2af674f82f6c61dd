using System.Collections.Generic;
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// A TCP connection to a device's raw printing port.
    /// </summary>
    public class TcpConnection : ConnectionA
    {
        /// <summary>
        /// The printing port a connection string without a port uses.
        /// </summary>
        internal static readonly int DEFAULT_ZPL_TCP_PORT = 9100;

        private readonly string address;
        private readonly int port;

        /// <summary>
        /// Creates a connection to <paramref name="address"/> (an IP address or a host name) on <paramref name="port"/>.
        /// </summary>
        public TcpConnection(string address, int port)
        {
            this.address = address;
            this.port = port;
            zebraConnector = new TcpZebraConnectorImpl(address, port);
        }

        /// <summary>
        /// Creates a connection from a connection string <c>[TCP:]host[:port]</c> (the port defaults to 9100).
        /// </summary>
        /// <exception cref="NotMyConnectionDataException">If the string has another form.</exception>
        protected TcpConnection(ConnectionInfo connectionInfo)
            : this(ParseAddress(connectionInfo, "TCP", false, DEFAULT_ZPL_TCP_PORT, out int port), port)
        {
        }

        /// <summary>
        /// Reads <c>PREFIX:host[:port]</c> (the prefix optional unless <paramref name="prefixRequired"/>),
        /// case-insensitively; returns the host and gives the port, or <paramref name="defaultPort"/>.
        /// </summary>
        /// <exception cref="NotMyConnectionDataException">If the string has another form.</exception>
        internal static string ParseAddress(ConnectionInfo connectionInfo, string prefix, bool prefixRequired, int defaultPort, out int port)
        {
            string myData = connectionInfo.GetMyData() ?? "";
            List<string> matches = RegexUtil.GetMatches(@"^\s*((?i)" + prefix + ":)" + (prefixRequired ? "" : "?") + @"([^:\s]+)(:(\d{1,5}))?\s*$", myData);
            if (matches.Count == 0)
            {
                throw new NotMyConnectionDataException(prefix + " Connection doesn't understand " + myData);
            }
            port = matches[4].Length > 0 ? int.Parse(matches[4]) : defaultPort;
            return matches[2];
        }

        /// <summary>
        /// Returns <c>host:port</c>.
        /// </summary>
        public override string SimpleConnectionName => address + ":" + port;

        /// <summary>
        /// Returns a reestablisher that reopens this connection once the printer answers again.
        /// </summary>
        public override ConnectionReestablisher GetConnectionReestablisher(long thresholdTime)
        {
            return new TcpConnectionReestablisher(this, thresholdTime);
        }

        /// <summary>
        /// Returns <c>TCP:host:port</c>.
        /// </summary>
        public override string ToString()
        {
            return "TCP:" + SimpleConnectionName;
        }
    }
}

using System.Net.Sockets;

namespace Zebra.Sdk.Comm.Internal
{
    /// <summary>
    /// Opens TCP sockets to one address and port.
    /// </summary>
    internal class TcpZebraConnectorImpl : ZebraConnector
    {
        private readonly string address;
        private readonly int port;

        public TcpZebraConnectorImpl(string address, int port)
        {
            this.address = address;
            this.port = port;
        }

        /// <inheritdoc/>
        public ZebraSocket Open()
        {
            ZebraSocket socket = new TcpZebraSocket(address, port);
            socket.Connect();
            return socket;
        }
    }
}

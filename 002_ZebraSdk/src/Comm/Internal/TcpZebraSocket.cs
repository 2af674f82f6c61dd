using System;
using System.IO;
using System.Net.Sockets;

namespace Zebra.Sdk.Comm.Internal
{
    /// <summary>
    /// A TCP socket to a device.
    /// </summary>
    internal class TcpZebraSocket : ZebraSocket
    {
        private readonly string address;
        private readonly int port;
        private TcpClient client;

        public TcpZebraSocket(string address, int port)
        {
            this.address = address;
            this.port = port;
        }

        /// <inheritdoc/>
        public void Connect()
        {
            try
            {
                client = new TcpClient();
                client.NoDelay = true;
                client.Connect(address, port);
            }
            catch (Exception e) when (e is SocketException || e is ArgumentException)
            {
                Close();
                throw new ConnectionException("Could not connect to " + address + ":" + port + ": " + e.Message, e);
            }
        }

        /// <inheritdoc/>
        public void Close()
        {
            if (client != null)
            {
                client.Close();
                client = null;
            }
        }

        /// <inheritdoc/>
        public BinaryReader GetInputStream()
        {
            return new BinaryReader(client.GetStream());
        }

        /// <inheritdoc/>
        public BinaryWriter GetOutputStream()
        {
            return new BinaryWriter(client.GetStream());
        }
    }
}

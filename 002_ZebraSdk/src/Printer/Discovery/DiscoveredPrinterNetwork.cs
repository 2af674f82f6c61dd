using System;
using System.Collections.Generic;
using System.Text;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer.Discovery
{
    /// <summary>
    /// A printer found by network discovery, with the data of its discovery reply.
    /// </summary>
    /// <remarks>
    /// The reply (the format <see cref="NetworkDiscoverer"/> asks for): a version byte (1), a type
    /// byte (2, reply), then fields up to the end, each a name length byte, the name (ASCII), a
    /// two-byte big-endian value length and the value (UTF-8). The fields become the discovery data
    /// (e.g. "MODEL", "HARDWARE_ADDRESS", "PORT_NUMBER"); "ADDRESS" is the address the reply came from.
    /// </remarks>
    public class DiscoveredPrinterNetwork : DiscoveredPrinter
    {
        internal const byte PROTOCOL_VERSION = 1;
        internal const byte REQUEST_TYPE = 1;
        internal const byte REPLY_TYPE = 2;

        /// <summary>
        /// Reads the discovery reply <paramref name="reply"/> that came from <paramref name="address"/>.
        /// </summary>
        /// <exception cref="DiscoveryException">The reply is not a discovery reply or is cut short.</exception>
        internal DiscoveredPrinterNetwork(String address, byte[] reply) : base(address)
        {
            if (reply.Length < 2 || reply[0] != PROTOCOL_VERSION || reply[1] != REPLY_TYPE)
            {
                throw new DiscoveryException("Not a discovery reply");
            }

            int position = 2;
            while (position < reply.Length)
            {
                int nameLength = reply[position++];
                if (position + nameLength + 2 > reply.Length)
                {
                    throw new DiscoveryException("Discovery reply cut short");
                }
                String name = Encoding.ASCII.GetString(reply, position, nameLength);
                position += nameLength;
                int valueLength = (reply[position] << 8) | reply[position + 1];
                position += 2;
                if (position + valueLength > reply.Length)
                {
                    throw new DiscoveryException("Discovery reply cut short");
                }
                discoSettings[name] = Encoding.UTF8.GetString(reply, position, valueLength);
                position += valueLength;
            }
            discoSettings["ADDRESS"] = address;
        }

        /// <summary>
        /// Returns a new TCP connection to the printer's reported port (9100 when it reports none).
        /// </summary>
        public override Connection GetConnection()
        {
            int port = discoSettings.TryGetValue("PORT_NUMBER", out String portNumber) ? int.Parse(portNumber) : TcpConnection.DEFAULT_ZPL_TCP_PORT;
            return new TcpConnection(address, port);
        }
    }
}

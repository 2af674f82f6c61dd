using System.Collections.Generic;
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// A TCP connection to both the printing port and the status port of a device.
    /// </summary>
    public class MultichannelTcpConnection : MultichannelConnection
    {
        /// <summary>
        /// Creates the connection from a connection string
        /// <c>MULTICHANNEL_TCP:host[:printing port][:status port]</c>; a missing or empty port is
        /// the default (9100 for printing, 9200 for status).
        /// </summary>
        /// <exception cref="NotMyConnectionDataException">If the string has another form.</exception>
        protected MultichannelTcpConnection(ConnectionInfo connectionInfo)
        {
            string myData = connectionInfo.GetMyData() ?? "";
            List<string> matches = RegexUtil.GetMatches(@"^\s*((?i)MULTICHANNEL_TCP:)([^:\s]+)(:(\d{0,5}))?(:(\d{1,5}))?\s*$", myData);
            if (matches.Count == 0)
            {
                throw new NotMyConnectionDataException("MULTICHANNEL_TCP Connection doesn't understand " + myData);
            }
            int printingPort = matches[4].Length > 0 ? int.Parse(matches[4]) : TcpConnection.DEFAULT_ZPL_TCP_PORT;
            int statusPort = matches[6].Length > 0 ? int.Parse(matches[6]) : TcpStatusConnection.DEFAULT_STATUS_TCP_PORT;
            raw = new TcpConnection(matches[2], printingPort);
            settings = new TcpStatusConnection(matches[2], statusPort);
        }

        /// <summary>
        /// Returns <c>MULTICHANNEL_TCP:host:printing port:status port</c>.
        /// </summary>
        public override string ToString()
        {
            return "MULTICHANNEL_TCP:" + raw.SimpleConnectionName + settings.SimpleConnectionName.Substring(settings.SimpleConnectionName.LastIndexOf(':'));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Zebra.Sdk.Printer.Discovery
{
    /// <summary>
    /// Finds printers on the network: sends a discovery request (UDP, port 4201) to the addresses of
    /// the chosen method, then reports each printer that replies before the timeout, in the
    /// background. The handler gets <see cref="DiscoveryHandler.DiscoveryFinished"/> at the timeout,
    /// or <see cref="DiscoveryHandler.DiscoveryError"/> when the network fails.
    /// </summary>
    /// <remarks>
    /// The request is two bytes: the version (1) and the type (1, request). The reply is read by
    /// <see cref="DiscoveredPrinterNetwork"/>.
    /// </remarks>
    public class NetworkDiscoverer
    {
        /// <summary>
        /// The UDP port printers answer discovery requests on.
        /// </summary>
        internal static int DiscoveryPort = 4201;

        /// <summary>
        /// The address local broadcast sends to (tests point it at this machine).
        /// </summary>
        internal static IPAddress LocalBroadcastAddress = IPAddress.Broadcast;

        /// <summary>
        /// The multicast group printers listen to for discovery (tests point it at this machine).
        /// </summary>
        internal static IPAddress MulticastGroup = IPAddress.Parse("239.255.42.1");

        private static readonly int DEFAULT_TIMEOUT = 5000;
        private static readonly int DEFAULT_HOPS = 5;
        private static readonly Regex SUBNET_PATTERN = new Regex(@"^(\d{1,3}\.\d{1,3}\.\d{1,3}\.)(\*|\d{1,3})(?:-(\d{1,3}))?$");

        private NetworkDiscoverer()
        {
        }

        /// <summary>
        /// Sends a request to the local broadcast address and to the discovery multicast group
        /// (5 hops) and reports the printers that answer within 5 seconds.
        /// </summary>
        public static void FindPrinters(DiscoveryHandler discoveryHandler)
        {
            Discover(discoveryHandler, new List<IPAddress> { LocalBroadcastAddress, MulticastGroup }, DEFAULT_HOPS, DEFAULT_TIMEOUT);
        }

        /// <summary>
        /// Sends a request to the discovery multicast group, <paramref name="hops"/> router hops far,
        /// and reports the printers that answer within 5 seconds.
        /// </summary>
        public static void Multicast(DiscoveryHandler discoveryHandler, int hops)
        {
            Discover(discoveryHandler, new List<IPAddress> { MulticastGroup }, hops, DEFAULT_TIMEOUT);
        }

        /// <summary>
        /// Sends a request to the local broadcast address (255.255.255.255) and reports the printers
        /// that answer within <paramref name="waitForResponsesTimeout"/> ms.
        /// </summary>
        public static void LocalBroadcast(DiscoveryHandler discoveryHandler, int waitForResponsesTimeout)
        {
            Discover(discoveryHandler, new List<IPAddress> { LocalBroadcastAddress }, DEFAULT_HOPS, waitForResponsesTimeout);
        }

        /// <summary>
        /// Sends a request to each address of <paramref name="subnetRange"/> ("1.2.3.4", "1.2.3.*"
        /// for 1 to 254, or "1.2.3.4-100") and reports the printers that answer within
        /// <paramref name="waitForResponsesTimeout"/> ms.
        /// </summary>
        /// <exception cref="DiscoveryException">The range is not one of these forms.</exception>
        public static void SubnetSearch(DiscoveryHandler discoveryHandler, String subnetRange, int waitForResponsesTimeout)
        {
            Match match = SUBNET_PATTERN.Match(subnetRange);
            if (!match.Success)
            {
                throw new DiscoveryException($"Invalid subnet range '{subnetRange}'");
            }

            bool wildcard = match.Groups[2].Value == "*";
            int first = wildcard ? 1 : int.Parse(match.Groups[2].Value);
            int last = wildcard ? 254 : match.Groups[3].Success ? int.Parse(match.Groups[3].Value) : first;
            List<IPAddress> addresses = new List<IPAddress>();
            for (int i = first; i <= last; i++)
            {
                addresses.Add(ParseAddress(match.Groups[1].Value + i));
            }
            Discover(discoveryHandler, addresses, DEFAULT_HOPS, waitForResponsesTimeout);
        }

        /// <summary>
        /// Sends a request to the broadcast address of a subnet (e.g. "10.1.2.255") and reports the
        /// printers that answer within <paramref name="waitForResponsesTimeout"/> ms.
        /// </summary>
        /// <exception cref="DiscoveryException">The address is not an IPv4 address.</exception>
        public static void DirectedBroadcast(DiscoveryHandler discoveryHandler, String ipAddress, int waitForResponsesTimeout)
        {
            Discover(discoveryHandler, new List<IPAddress> { ParseAddress(ipAddress) }, DEFAULT_HOPS, waitForResponsesTimeout);
        }

        private static IPAddress ParseAddress(String text)
        {
            if (!IPAddress.TryParse(text, out IPAddress address) || address.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new DiscoveryException($"Invalid address '{text}'");
            }
            return address;
        }

        private static void Discover(DiscoveryHandler discoveryHandler, List<IPAddress> addresses, int hops, int timeout)
        {
            Task.Run(() =>
            {
                try
                {
                    SendAndCollect(discoveryHandler, addresses, hops, timeout);
                }
                catch (SocketException e)
                {
                    discoveryHandler.DiscoveryError(e.Message);
                    return;
                }
                discoveryHandler.DiscoveryFinished();
            });
        }

        private static void SendAndCollect(DiscoveryHandler discoveryHandler, List<IPAddress> addresses, int hops, int timeout)
        {
            using Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.EnableBroadcast = true;
            socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, hops);
            socket.Bind(new IPEndPoint(IPAddress.Any, 0));

            byte[] request = { DiscoveredPrinterNetwork.PROTOCOL_VERSION, DiscoveredPrinterNetwork.REQUEST_TYPE };
            foreach (IPAddress address in addresses)
            {
                socket.SendTo(request, new IPEndPoint(address, DiscoveryPort));
            }

            // A printer reached by more than one address answers more than once: it is reported once.
            HashSet<String> found = new HashSet<String>();
            byte[] buffer = new byte[65536];
            DateTime deadline = DateTime.Now.AddMilliseconds(timeout);
            int remaining;
            while ((remaining = (int)(deadline - DateTime.Now).TotalMilliseconds) > 0)
            {
                socket.ReceiveTimeout = remaining;
                EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                int count;
                try
                {
                    count = socket.ReceiveFrom(buffer, ref sender);
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut)
                {
                    break;
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionReset)
                {
                    // Windows reports an address where nothing listens on the next receive.
                    continue;
                }

                String senderAddress = ((IPEndPoint)sender).Address.ToString();
                DiscoveredPrinterNetwork printer;
                try
                {
                    printer = new DiscoveredPrinterNetwork(senderAddress, buffer[..count]);
                }
                catch (DiscoveryException)
                {
                    // Not a discovery reply (e.g. another program's datagram): ignored.
                    continue;
                }
                if (found.Add(senderAddress))
                {
                    discoveryHandler.FoundPrinter(printer);
                }
            }
        }
    }
}

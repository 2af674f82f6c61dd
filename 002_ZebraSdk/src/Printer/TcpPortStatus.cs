namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// One line of a printer's TCP port table: a port of the printer and what is on it.
    /// </summary>
    public class TcpPortStatus
    {
        /// <summary>
        /// Creates the entry of <paramref name="printerPort"/>; a listening port has no remote end
        /// ("*").
        /// </summary>
        public TcpPortStatus(string printerPort, string remoteIpAddress, string remotePort, string status)
        {
            PrinterPort = printerPort;
            RemoteIpAddress = remoteIpAddress;
            RemotePort = remotePort;
            Status = status;
        }

        /// <summary>
        /// The port on the printer.
        /// </summary>
        public string PrinterPort { get; }

        /// <summary>
        /// The address of the remote end, "*" when none.
        /// </summary>
        public string RemoteIpAddress { get; }

        /// <summary>
        /// The port of the remote end, "*" when none.
        /// </summary>
        public string RemotePort { get; }

        /// <summary>
        /// The state of the port, for example LISTEN or ESTABLISHED.
        /// </summary>
        public string Status { get; }

        /// <summary>
        /// The entry as one readable line, for example "Port 9100: ESTABLISHED with 10.0.0.5:50123".
        /// </summary>
        public override string ToString()
        {
            return RemoteIpAddress == "*"
                ? "Port " + PrinterPort + ": " + Status
                : "Port " + PrinterPort + ": " + Status + " with " + RemoteIpAddress + ":" + RemotePort;
        }
    }
}

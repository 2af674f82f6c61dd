using Zebra.Sdk.Printer;

namespace Zebra.Sdk.Comm.Internal
{
    /// <summary>
    /// Reconnects a TCP connection to a printer that restarts.
    /// </summary>
    internal class TcpConnectionReestablisher : ConnectionReestablisherBase, ConnectionReestablisher
    {
        public TcpConnectionReestablisher(Connection c, long thresholdTime) : base(c, thresholdTime)
        {
        }

        /// <summary>
        /// Asks the printer for its firmware version over the same connection, reopening it until
        /// the printer answers, and hands the Link-OS printer on it to <paramref name="handler"/>.
        /// The first attempt goes over the socket as it is: a printer that has begun to restart
        /// has dropped it and does not answer there.
        /// </summary>
        public override void ReestablishConnection(PrinterReconnectionHandler handler)
        {
            string firmwareVersion = WaitForPrinterToComeOnlineViaSgdAndGetFwVer(zebraPrinterConnection);
            ZebraPrinterLinkOs printer = ZebraPrinterFactory.CreateLinkOsPrinter(ZebraPrinterFactory.GetInstance(zebraPrinterConnection));
            handler.PrinterOnline(printer, firmwareVersion);
        }
    }
}

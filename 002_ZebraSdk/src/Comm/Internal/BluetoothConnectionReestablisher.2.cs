/*
 * Reconnects to a Bluetooth printer after it drops. It builds a new BluetoothConnection from the
 * old one's MAC address and read timeouts, and waits until the printer answers and reports its
 * version. It then wraps that connection as a Link-OS printer and passes it, with the version, to
 * the handler.
 */
using System.Runtime.CompilerServices;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer;

namespace Zebra.Sdk.Comm.Internal
{
    /// <summary>
    /// PrinterReestablisher implementation that attempts to reestablish connection and get a new reestablish object based on printer language.
    /// </summary>
    internal class BluetoothConnectionReestablisher : ConnectionReestablisherBase,ConnectionReestablisher
    {
        public BluetoothConnectionReestablisher(Connection c,long thresholdTime) : base(c,thresholdTime)
        {
        }

        public override void ReestablishConnection(PrinterReconnectionHandler handler)
        {
            // The cast throws InvalidCastException if the base class was given any connection type
            // other than BluetoothConnection.
            BluetoothConnection connection = (BluetoothConnection)zebraPrinterConnection;
            string macAddress = connection.MACAddress;
            int maxTimeoutForRead = connection.MaxTimeoutForRead;
            int timeToWaitForMoreData = connection.TimeToWaitForMoreData;
            Connection newZebraPrinterConnection = new BluetoothConnection(macAddress, maxTimeoutForRead,timeToWaitForMoreData);
            // The version string returned here is passed unchanged to handler.PrinterOnline.
            string version = WaitForPrinterToComeOnlineViaSgdAndGetFwVer(newZebraPrinterConnection);

            ZebraPrinterLinkOs zebraPrinterLinkOs =
                    ZebraPrinterFactory.CreateLinkOsPrinter(ZebraPrinterFactory.GetInstance(newZebraPrinterConnection));
            handler.PrinterOnline(zebraPrinterLinkOs, version);
        }
    }
}

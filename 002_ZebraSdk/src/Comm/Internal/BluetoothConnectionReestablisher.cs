using Zebra.Sdk.Printer;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Comm.Internal;

namespace Zebra.Sdk.Comm.Internal
{
  /// <summary>
  /// Specialized for Bluetooth connections.
  /// </summary>
  /// <seealso cref="Zebra.Sdk.Comm.ConnectionReestablisherBase" />
  internal class BluetoothConnectionReestablisher : ConnectionReestablisherBase, ConnectionReestablisher
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="BluetoothConnectionReestablisher"/> class.
    /// </summary>
    /// <param name="c">The <see cref="Connection"/> instance to keep reestablishing.</param>
    /// <param name="thresholdTime">The maximum amount of time to try keep reestablishing a new <see cref="Connection"/> instance.</param>
    public BluetoothConnectionReestablisher(Connection c, long thresholdTime)
    : base(c, thresholdTime)
    {
    }

    /// <summary>
    /// Reestablishes this <see cref="BluetoothConnectionReestablisher"/>'s <see cref="Connection"/> instance
    /// using the settings of the current connection and invokes the <see cref="PrinterReconnectionHandler.PrinterOnline"/> method
    /// of the given <see cref="PrinterReconnectionHandler"/> with the new printer.
    /// </summary>
    /// <param name="handler">The <see cref="PrinterReconnectionHandler"/> to notify when the printer is back online.</param>
    public override void ReestablishConnection(PrinterReconnectionHandler handler)
    {
      // Only Bluetooth connections are accepted. Any other connection type throws
      // InvalidCastException.
      var btZebraPrinterConnection = (BluetoothConnection)this.zebraPrinterConnection;

      string macAddress = btZebraPrinterConnection.MACAddress;
      int maxTimeoutForRead = btZebraPrinterConnection.MaxTimeoutForRead;
      int timeToWaitForMoreData = btZebraPrinterConnection.TimeToWaitForMoreData;

      // A fresh connection is built with the same address and timeouts, because the old one cannot
      // be reused after the printer restarts.
      Connection rebuiltZebraPrinterConnection = new Zebra.Sdk.Comm.BluetoothConnection(macAddress, maxTimeoutForRead, timeToWaitForMoreData);

      // This blocks until the printer answers SGD queries or the base threshold runs out, and it
      // returns the firmware version that is passed to the handler.
      string firmwareVersion = WaitForPrinterToComeOnlineViaSgdAndGetFwVer(rebuiltZebraPrinterConnection);

      var printer = Zebra.Sdk.Printer.ZebraPrinterFactory.CreateLinkOsPrinter(
          Zebra.Sdk.Printer.ZebraPrinterFactory.GetInstance(rebuiltZebraPrinterConnection));

      handler.PrinterOnline(printer, firmwareVersion);
    }
  }
}

/*
 * Represents a printer found over Bluetooth: the constructor records its friendly name and fills
 * the discovery settings with the address and name, and GetConnection opens a Bluetooth connection
 * to that address.
 */
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer.Discovery
{
    /// <summary>
    /// A discovered printer using Bluetooth.
    /// </summary>
    public class DiscoveredPrinterBluetooth : DiscoveredPrinter
    {
        public readonly string friendlyName;

        public DiscoveredPrinterBluetooth(string macAddress, string friendlyName)
         : base(macAddress)
        {
            BluetoothHelper bluetoothHelper = new BluetoothHelper();
            // Construction is refused wherever the helper's Windows 10 check fails, so no instance
            // can exist there.
            if (bluetoothHelper.IsWindows10())
            {
                this.friendlyName = friendlyName;
                discoSettings.Add("MAC_ADDRESS", base.Address);
                discoSettings.Add("FRIENDLY_NAME", friendlyName);
            }
            else
            {
                throw new ConnectionException("Operating system not supported for Bluetooth discovery");
            }
        }

        /// <summary>
        /// Returns a new connection.
        /// </summary>
        /// <returns> The new connection.</returns>
        public override Connection GetConnection()
        {
            return new BluetoothConnection(base.Address);
        }
    }
}

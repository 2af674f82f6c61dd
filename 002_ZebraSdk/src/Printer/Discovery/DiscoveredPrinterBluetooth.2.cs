using Zebra.Sdk.Comm;
using Zebra.Sdk.Comm.Internal;

namespace Zebra.Sdk.Printer.Discovery {
    /// <summary>
    /// This class represents a Bluetooth device that has been discovered.
    /// </summary>
    public class DiscoveredPrinterBluetooth : DiscoveredPrinter {
        /// <summary>
        /// The friendly name of the Bluetooth device.
        /// </summary>
        public readonly string friendlyName;

        /// <summary>
        /// Guarded the same way as discovery, so this type cannot be created outside Windows 10
        /// even from a known address.
        /// </summary>
        public DiscoveredPrinterBluetooth(string macAddress, string friendlyName) : base(macAddress) {
            if (new BluetoothHelper().IsWindows10()) {
                this.friendlyName = friendlyName;
                // Stores Address rather than the macAddress argument, so the key holds whatever
                // the base class kept.
                discoSettings.Add("MAC_ADDRESS", Address);
                discoSettings.Add("FRIENDLY_NAME", friendlyName);
            } else {
                throw new ConnectionException("Operating system not supported for Bluetooth discovery");
            }
        }

        /**
         * {@inheritDoc}
         */
        public override Connection GetConnection() {
            return new BluetoothConnection(Address);
        }
    }
}

/*
 * Bluetooth connection on the serial channel whose MAC-address constructors plug in the insecure
 * connector; the description-string constructor goes straight to the parent, which builds its own
 * connector there.
 */
using Zebra.Sdk.Comm.Internal;

namespace Zebra.Sdk.Comm
{
    public class BluetoothConnectionInsecure : BluetoothConnection
    {
        protected BluetoothConnectionInsecure(ConnectionInfo connectionInfo)
            : base(connectionInfo)
        {
        }

        /// <summary>
        /// Uses DEFAULT_MAX_TIMEOUT_FOR_READ, not the parent's 10000.
        /// </summary>
        public BluetoothConnectionInsecure(string macAddress)
            : this(macAddress, DEFAULT_MAX_TIMEOUT_FOR_READ, DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA)
        {
        }

        public BluetoothConnectionInsecure(string macAddress, int maxTimeoutForRead, int timeToWaitForMoreData)
            : base(new BluetoothInsecureZebraConnectorImpl(new BluetoothHelper().FormatMacAddress(macAddress), ConnectionChannel.SERIAL), 
                  new BluetoothHelper().FormatMacAddress(macAddress), maxTimeoutForRead, timeToWaitForMoreData)
        {
        }
    }
}

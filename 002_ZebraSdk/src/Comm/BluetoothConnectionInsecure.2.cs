/*
 * Opens a Bluetooth printing channel through BluetoothInsecureZebraConnectorImpl, not the base
 * class's default connector; Open, Close and the reads are inherited unchanged.
 */
using Zebra.Sdk.Comm.Internal;

namespace Zebra.Sdk.Comm
{
    public class BluetoothConnectionInsecure : BluetoothConnection
    {
        protected BluetoothConnectionInsecure(ConnectionInfo connectionInfo) : base(connectionInfo) { }

        /// <summary>
        /// Uses the shared DEFAULT_MAX_TIMEOUT_FOR_READ, not the base class's own 10000 ms read
        /// limit.
        /// </summary>
        public BluetoothConnectionInsecure(string macAddress) :
            this(macAddress, DEFAULT_MAX_TIMEOUT_FOR_READ, DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA)
        {
        }

        public BluetoothConnectionInsecure(string macAddress, int maxTimeoutForRead, int timeToWaitForMoreData) :
            base(new BluetoothInsecureZebraConnectorImpl(new BluetoothHelper().FormatMacAddress(macAddress), ConnectionChannel.Printing), new BluetoothHelper().FormatMacAddress(macAddress), maxTimeoutForRead, timeToWaitForMoreData)
        {
        }
    }
}

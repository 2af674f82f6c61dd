/*
 * Opens a Bluetooth status channel through BluetoothInsecureZebraConnectorImpl; Open, Close and
 * the reads come from BluetoothStatusConnection.
 */
using Zebra.Sdk.Comm.Internal;

namespace Zebra.Sdk.Comm
{
    public class BluetoothStatusConnectionInsecure : BluetoothStatusConnection
    {
        /// <summary>
        /// Connection-string parsing is left to the base, which builds its own default connector.
        /// </summary>
        protected BluetoothStatusConnectionInsecure(ConnectionInfo connectionInfo) : base(connectionInfo) { }

        public BluetoothStatusConnectionInsecure(string macAddress) :
            this(macAddress, DEFAULT_MAX_TIMEOUT_FOR_READ, DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA)
        {
        }

        /// <summary>
        /// The base still throws ConnectionException off Windows 10, after the connector is built.
        /// </summary>
        public BluetoothStatusConnectionInsecure(string macAddress, int maxTimeoutForRead, int timeToWaitForMoreData) :
            base(new BluetoothInsecureZebraConnectorImpl(new BluetoothHelper().FormatMacAddress(macAddress), ConnectionChannel.Status), new BluetoothHelper().FormatMacAddress(macAddress), maxTimeoutForRead, timeToWaitForMoreData)
        {
        }
    }
}

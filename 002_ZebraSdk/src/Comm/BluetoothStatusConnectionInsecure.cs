/*
 * Status connection on the generic channel whose MAC-address constructors use the insecure
 * connector; construction from a description string is passed to the parent unchanged, which
 * creates the parent's own connector.
 */
using Zebra.Sdk.Comm.Internal;

namespace Zebra.Sdk.Comm
{
    public class BluetoothStatusConnectionInsecure : BluetoothStatusConnection
    {
        protected BluetoothStatusConnectionInsecure(ConnectionInfo connectionInfo)
            : base(connectionInfo)
        {
        }

        /// <summary>
        /// Defaults match the parent's: DEFAULT_MAX_TIMEOUT_FOR_READ and
        /// DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA.
        /// </summary>
        public BluetoothStatusConnectionInsecure(string macAddress)
            : this(macAddress, DEFAULT_MAX_TIMEOUT_FOR_READ, DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA)
        {
        }

        public BluetoothStatusConnectionInsecure(string macAddress, int maxTimeoutForRead, int timeToWaitForMoreData)
            : base(new BluetoothInsecureZebraConnectorImpl(new BluetoothHelper().FormatMacAddress(macAddress), ConnectionChannel.GENERIC), 
                  new BluetoothHelper().FormatMacAddress(macAddress), maxTimeoutForRead, timeToWaitForMoreData)
        {
        }
    }
}

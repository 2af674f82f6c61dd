/*
 * Opens a Bluetooth link for printer status over the generic channel rather than the serial one,
 * following the same pattern as the serial Bluetooth connection. Every constructor requires
 * Windows 10 and sets the connector, the formatted MAC and the read timeouts. Open wraps the base
 * input stream in a reader, and the read methods use that reader only while connected. Its
 * description strings use the "BT_STATUS:" prefix, have no "mB=" fallback and default to
 * DEFAULT_MAX_TIMEOUT_FOR_READ.
 */
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Comm
{
    public class BluetoothStatusConnection : ConnectionStatusA
    {
        /// <summary>
        /// Evaluates to "BT_STATUS:".
        /// </summary>
        protected static string CONNECTION_STRING_ID = $"{ConnectionBuilderPrefix}:";

        protected string friendlyName = string.Empty;
        protected string macAddress;

        private BluetoothStreamReader streamReader;

        private const int PRE_CLOSE_DELAY = 5000;
        private const int POST_CLOSE_DELAY = 100;

        private static string ConnectionBuilderPrefix => "BT_STATUS";

        protected BluetoothStatusConnection(ConnectionInfo connectionInfo)
        {
            var sPortAddress = connectionInfo.GetMyData();
            // Optional "BT_STATUS:" prefix and then six hex pairs, with the address in group 2; a
            // "BT:" prefix does not match here, so "BT:00:11:22:33:44:55" fails both patterns and
            // is rejected.
            string regex = "^\\s*(" + ConnectionBuilderPrefix + ":)?([a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2})\\s*$";
            var matchList = Util.RegexUtil.GetMatches(regex, sPortAddress);
            if (matchList.Count < 3)
            {
                // Colon-free fallback: "BT_STATUS:001122334455" yields "001122334455" at index 2;
                // like the first pattern, it needs at least three entries.
                string regex1 = "^\\s*(" + ConnectionBuilderPrefix + ":)?([^:]+)\\s*$";
                matchList = Util.RegexUtil.GetMatches(regex1, sPortAddress);
                if (matchList.Count < 3)
                {
                    throw new NotMyConnectionDataException($"BT Connection doesn't understand {sPortAddress}");
                }
            }

            BluetoothHelper helper = new();
            if (helper.IsWindows10())
            {
                string mac = helper.FormatMacAddress(matchList[2]);
                // GENERIC channel here, where the serial connection uses SERIAL.
                zebraConnector = new BluetoothZebraConnectorImpl(mac, ConnectionChannel.GENERIC);
                macAddress = mac;
                maxTimeoutForRead = DEFAULT_MAX_TIMEOUT_FOR_READ;
                timeToWaitForMoreData = DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA;
            }
            else
            {
                throw new ConnectionException("Operating system not supported for Bluetooth connections");
            }
        }

        public BluetoothStatusConnection(string macAddress) : this(macAddress, DEFAULT_MAX_TIMEOUT_FOR_READ, DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA) { }

        public BluetoothStatusConnection(string macAddress, int maxTimeoutForRead, int timeToWaitForMoreData)
            : this(new BluetoothZebraConnectorImpl(new BluetoothHelper().FormatMacAddress(macAddress), ConnectionChannel.GENERIC), new BluetoothHelper().FormatMacAddress(macAddress), 
                  maxTimeoutForRead, timeToWaitForMoreData)
        {            
        }

        protected BluetoothStatusConnection(ZebraConnector zebraConnector, string macAddress, int maxTimeoutForRead, int timeToWaitForMoreData)
        {
            if (new BluetoothHelper().IsWindows10())
            {
                this.zebraConnector = zebraConnector;
                this.macAddress = macAddress;
                this.maxTimeoutForRead = maxTimeoutForRead;
                this.timeToWaitForMoreData = timeToWaitForMoreData;
            }
            else
            {
                throw new ConnectionException("Operating system not supported for Bluetooth connections");
            }
        }

        /// <summary>
        /// base.Open runs first so that inputStream exists before it is wrapped.
        /// </summary>
        public override void Open()
        {
            base.Open();
            friendlyName = BluetoothDeviceHelper.GetFriendlyNameFromDevice(macAddress);
            streamReader = new BluetoothStreamReader(inputStream.BaseStream);
        }

        /// <summary>
        /// Pauses 5000 only while connected, clears the name, closes the base connection and then
        /// the reader if Open created it, and finally pauses 100.
        /// </summary>
        public override void Close()
        {
            if (Connected)
            {
                Sleeper.Sleep(PRE_CLOSE_DELAY);
            }

            friendlyName = string.Empty;
            base.Close();

            if (streamReader != null)
            {
                streamReader.Close();
            }

            Sleeper.Sleep(POST_CLOSE_DELAY);
        }

        /// <summary>
        /// Reads the fields directly; before Open or after Close the name is empty, so the text
        /// ends in a colon.
        /// </summary>
        public override string ToString()
        {
            return $"Bluetooth_STATUS:{macAddress}:{friendlyName}";
        }

        public override string SimpleConnectionName
        {
            get
            {
                return $"{MACAddress}:{FriendlyName}";
            }
        }

        public string MACAddress
        {
            get
            {
                return macAddress;
            }
        }

        public string FriendlyName
        {
            get
            {
                return friendlyName;
            }
        }

        /// <summary>
        /// -1 when not connected.
        /// </summary>
        public override int BytesAvailable()
        {
            if (Connected)
            {
                return streamReader.BytesAvailable();
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// 0 to 255 for a byte read, or -1 when Read returns null or an empty array.
        /// </summary>
        public override int ReadChar()
        {
            byte[] buf = Read(1);
            if (buf == null || buf.Length == 0)
            {
                return -1;
            }
            else
            {
                return buf[0];
            }
        }

        /// <summary>
        /// Returns null when not connected, so callers must check for it.
        /// </summary>
        public override byte[] Read(int maxBytesToRead)
        {
            if (Connected)
            {
                return streamReader.Read(maxBytesToRead);
            }
            else
            {
                return null!;
            }
        }
    }
}

/*
 * Opens a Bluetooth link to a printer over the serial channel, identified by a MAC address that is
 * either passed in or parsed from a connection description string. Apart from the empty protected
 * constructor, each constructor checks that the helper reports Windows 10 and throws
 * ConnectionException otherwise. Each of those constructors also fills the base class's connector,
 * the stored MAC and the two read timeouts. Open must run before any read: it opens the base
 * connection, looks up the friendly name and wraps the base input stream in the reader that
 * BytesAvailable, Read and ReadChar use while connected. Close pauses 5000 first when connected
 * and 100 at the end.
 */
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Comm
{
    public class BluetoothConnection : ConnectionA
    {
        /// <summary>
        /// Read timeout used by this class's MAC and description-string constructors; the insecure
        /// subclass passes DEFAULT_MAX_TIMEOUT_FOR_READ instead.
        /// </summary>
        private const int MAX_TIMEOUT_FOR_READ = 10000;

        protected string friendlyName = string.Empty;
        protected string macAddress;

        /// <summary>
        /// Created by Open and null until then.
        /// </summary>
        internal BluetoothStreamReader streamReader;

        protected BluetoothConnection()
        {
        }

        private const int PRE_CLOSE_DELAY = 5000;
        private const int POST_CLOSE_DELAY = 100;

        private static string ConnectionBuilderPrefix
        {
            get
            {
                return "BT";
            }
        }

        protected BluetoothConnection(ConnectionInfo connectionInfo)
        {
            var sPortAddress = connectionInfo.GetMyData();
            // Matches an optional "BT:" prefix followed by six colon-separated hex pairs, with the
            // address in group 2: "BT:00:11:22:33:44:55" yields "00:11:22:33:44:55" at index 2.
            string regex = "^\\s*(" + ConnectionBuilderPrefix + ":)?([a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2})\\s*$";
            var matchList = Util.RegexUtil.GetMatches(regex, sPortAddress);
            // Fewer than three entries counts as no usable match, because index 2 is read below.
            if (matchList.Count < 3)
            {
                // Fallback for strings that carry the address as an "mB=" parameter: group 2 is
                // the text between "mB=" and the next "&", so "x mB=001122334455&y" yields
                // "001122334455".
                string regex1 = "(.*)mB=(.*?)&(.*)";
                matchList = Util.RegexUtil.GetMatches(regex1, sPortAddress);
                if (!matchList.Any())
                {
                    // Last fallback: an optional "BT:" prefix and then text with no colons, so
                    // "BT:001122334455" gives "001122334455" in group 2; anything else is rejected
                    // as not this type's data.
                    string regex2 = "^\\s*(" + ConnectionBuilderPrefix + ":)?([^:]+)\\s*$";
                    matchList = Util.RegexUtil.GetMatches(regex2, sPortAddress);
                    if (!matchList.Any())
                    {
                        throw new NotMyConnectionDataException($"BT Connection doesn't understand {sPortAddress}");
                    }
                }
            }

            BluetoothHelper helper = new();
            if (helper.IsWindows10())
            {
                // The parsed address is normalized by FormatMacAddress before it reaches both the
                // connector and the MACAddress property.
                string mac = helper.FormatMacAddress(matchList[2]);
                zebraConnector = new BluetoothZebraConnectorImpl(mac, ConnectionChannel.SERIAL);
                macAddress = mac;
                maxTimeoutForRead = MAX_TIMEOUT_FOR_READ;
                timeToWaitForMoreData = DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA;
            }
            else
            {
                throw new ConnectionException("Operating system not supported for Bluetooth connections");
            }
        }

        public BluetoothConnection(string macAddress)
            : this(macAddress, MAX_TIMEOUT_FOR_READ, DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA)
        {
        }

        public BluetoothConnection(string macAddress, int maxTimeoutForRead, int timeToWaitForMoreData)
            : this(new BluetoothZebraConnectorImpl(new BluetoothHelper().FormatMacAddress(macAddress), ConnectionChannel.SERIAL), new BluetoothHelper().FormatMacAddress(macAddress), 
                  maxTimeoutForRead, timeToWaitForMoreData)
        {
        }

        protected BluetoothConnection(ZebraConnector zebraConnector, string macAddress, int maxTimeoutForRead, int timeToWaitForMoreData)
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
        /// base.Open comes first because it provides inputStream, whose BaseStream the new reader
        /// wraps.
        /// </summary>
        public override void Open()
        {
            base.Open();
            friendlyName = BluetoothDeviceHelper.GetFriendlyNameFromDevice(macAddress);
            streamReader = new BluetoothStreamReader(inputStream.BaseStream);
        }

        /// <summary>
        /// The 5000 wait happens only while still connected; the name is cleared before base.Close,
        /// and the reader is closed only if Open ever created it.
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

        public override string ToString()
        {
            return $"Bluetooth:{MACAddress}:{FriendlyName}";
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

        public override ConnectionReestablisher GetConnectionReestablisher(long thresholdTime)
        {
            return new BluetoothConnectionReestablisher(this, thresholdTime);
        }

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
        /// Returns the byte as 0 to 255, or -1 when Read gives null because the link is not
        /// connected, or gives an empty array.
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

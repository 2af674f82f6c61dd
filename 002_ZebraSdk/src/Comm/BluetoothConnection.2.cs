using System;
using System.Collections.Generic;
using System.Linq;
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Util;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Comm
{
    /**
     * Encapsulates a bluetooth Serial Port Profile (SPP) connection to a device.
     */
    public class BluetoothConnection : ConnectionA
    {
        /** The maximum timeout for a read, in milliseconds. */
        private static int MAX_TIMEOUT_FOR_READ = 10000;
        /// <summary>
        /// This is stored in the form FormatMacAddress produces.
        /// </summary>
        protected string macAddress;
        /// <summary>
        /// Both delays are in milliseconds and are passed to Sleeper during Close.
        /// </summary>
        private readonly static int PRE_CLOSE_DELAY = 5000;
        private readonly static int POST_CLOSE_DELAY = 100;

        /** Prefix that should always show up in a connection string connecting via BluetoothConnection */
        private static string ConnectionBuilderPrefix => "BT";

        protected string friendlyName = "";
        internal BluetoothStreamReader streamReader = null;

        protected BluetoothConnection() { }

        protected BluetoothConnection(ConnectionInfo connectionInfo)
        {
            string myData = connectionInfo.GetMyData();
            // MACADDR is 6 pairs of [0-9,a-f] separated by ':'.
            string regexUS = @"^\s*(" + ConnectionBuilderPrefix + @":)?([a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2})\s*$";
            // The match list holds the whole match at index 0, the optional prefix at 1, and the
            // address at 2, so fewer than 3 entries means the MAC form did not match.
            List<string> matches = RegexUtil.GetMatches(regexUS, myData);
            // The order matters. A strict MAC match is tried first, then the multichannel form,
            // then any colon-free token. The generic pattern would reject a MAC, because a MAC
            // contains colons.
            if (matches.Count < 3)
            {
                // We check for multichannel next
                string regexMultiChannel = @"(.*)mB=(.*?)&(.*)";
                matches = RegexUtil.GetMatches(regexMultiChannel, myData);
                // For the multichannel form, entry 2 is the text between "mB=" and the first "&"
                // that follows.
                if (!matches.Any())
                {
                    string regexGeneric = @"^\s*(" + ConnectionBuilderPrefix + @":)?([^:]+)\s*$";
                    matches = RegexUtil.GetMatches(regexGeneric, myData);
                    if (!matches.Any())
                    {
                        /* Otherwise, we just don't know what to do with it that the regexes recognize */
                        throw new NotMyConnectionDataException("BT Connection doesn't understand " + myData);
                    }
                }
            }

            /* The 0th entry is the entire match, the 2nd is the address */
            var helper = new BluetoothHelper();
            if (helper.IsWindows10())
            {
                // The connector is created for the printing channel, and reads use the 10 second
                // maximum timeout.
                string formattedMacAddress = helper.FormatMacAddress(matches[2]);
                this.zebraConnector = new BluetoothZebraConnectorImpl(formattedMacAddress, ConnectionChannel.Printing);
                this.macAddress = formattedMacAddress;
                this.maxTimeoutForRead = MAX_TIMEOUT_FOR_READ;
                this.timeToWaitForMoreData = DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA;
            }
            else
            {
                // Connections are built only on Windows 10; on any other system construction
                // throws.
                throw new ConnectionException("Operating system not supported for Bluetooth connections");
            }
        }

        /**
         * Creates a new <code>BluetoothConnection</code> with the given MAC address.
         * 
         * @param macAddress The MAC address of a remote device. Must be in format "AA:AA:AA:AA:AA:AA".
         */
        public BluetoothConnection(string macAddress) : 
            this(macAddress, MAX_TIMEOUT_FOR_READ, DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA)
        {
        }

        /**
         * Creates a new <code>BluetoothConnection</code> with the given MAC address and settings timing parameters.
         * 
         * @param macAddress The MAC address of a remote device. Must be in format "AA:AA:AA:AA:AA:AA".
         * @param maxTimeoutForRead Number of milliseconds to block on a read before an exception is thrown
         * @param timeToWaitForMoreData Number of milliseconds to wait without reading data before returning
         * 
         */
        public BluetoothConnection(string macAddress, int maxTimeoutForRead, int timeToWaitForMoreData) : 
            this(new Internal.BluetoothZebraConnectorImpl(new BluetoothHelper().FormatMacAddress(macAddress), ConnectionChannel.Printing), new BluetoothHelper().FormatMacAddress(macAddress), maxTimeoutForRead, timeToWaitForMoreData)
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
        /// The friendly name and reader are set up after the base open, because the reader wraps
        /// the input stream that the base open provides.
        /// </summary>
        public override void Open()
        {
            base.Open();
            friendlyName = BluetoothDeviceHelper.GetFriendlyNameFromDevice(this.macAddress);
            streamReader = new BluetoothStreamReader(inputStream.BaseStream);
        }

        public override void Close()
        {
            // This waits 5 seconds only when connected, so closing an already closed connection
            // stays fast.
            if (Connected)
            {
                /* We experience issues flushing data if we close too quickly after
                 * writing data. Data will get dropped in this case. To circumvent,
                 * sleep for a few seconds (the time is arbitrary) first.
                 */
                Sleeper.Sleep(PRE_CLOSE_DELAY);
            }
            // Clear the 'friendly name' const here -- as it is no longer available once the connection is closed.
            friendlyName = "";
            // The base connection is closed before the stream reader, and the reader is not set
            // back to null.
            base.Close();

            if (streamReader != null)
            {
                streamReader.Close();
            }

            // Ensure enough time for native resources to free up first.
            Sleeper.Sleep(POST_CLOSE_DELAY);
        }

        /**
         * {@inheritDoc}
         */
        public override String ToString()
        {
            return "Bluetooth:" + this.MACAddress + ":" + this.FriendlyName;
        }

        public override string SimpleConnectionName => this.MACAddress + ":" + this.FriendlyName;

        /**
           * @return the MAC Address of the printer these settings are tied to.
           */
        public string MACAddress => macAddress;

        /**
         * @return the FriendlyName of the printer these settings are tied to.
         */
        public string FriendlyName => friendlyName;

        public override ConnectionReestablisher GetConnectionReestablisher(long thresholdTime)
        {
            return new BluetoothConnectionReestablisher(this, thresholdTime);
        }

        /// <summary>
        /// This returns -1 when not connected, rather than throwing.
        /// </summary>
        public override int BytesAvailable()
        {
            if (Connected)
            {
                return streamReader.BytesAvailable();
            }

            return -1;
        }

        /// <summary>
        /// A null or empty read is reported as -1. Otherwise the byte comes back as 0 to 255.
        /// </summary>
        public override int ReadChar()
        {
            byte[] byteArray = Read(/* maxBytes= */ 1);

            // End of stream?
            if (byteArray == null || byteArray.Length == 0)
            {
                return -1;
            }
            else
            {
                return byteArray[0];
            }
        }

        public override byte[] Read(int maxBytesToRead)
        {
            if (Connected)
            {
                // When not connected this returns null, not an empty array.
                return streamReader.Read(maxBytesToRead);
            }
            return null;
        }
    }
}

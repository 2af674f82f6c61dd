using System;
using System.Collections.Generic;
using System.Linq;
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Util;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Comm
{
    /**
     * Encapsulates a bluetooth Serial Port Profile (SPP) status connection to a device.
     */
    public class BluetoothStatusConnection : ConnectionStatusA
    {
        protected string macAddress;
        private readonly static int PRE_CLOSE_DELAY = 5000;
        private readonly static int POST_CLOSE_DELAY = 100;

        /** Prefix that should always show up in a connection string connecting via BluetoothStatusConnection */
        private static string ConnectionBuilderPrefix => "BT_STATUS";
        /// <summary>
        /// This is the prefix plus a colon, so it reads "BT_STATUS:".
        /// </summary>
        protected static string CONNECTION_STRING_ID = ConnectionBuilderPrefix + ":";

        protected string friendlyName = "";
        private BluetoothStreamReader streamReader = null;

        protected BluetoothStatusConnection(ConnectionInfo connectionInfo)
        {
            string myData = connectionInfo.GetMyData();
            // MACADDR is 6 pairs of [0-9,a-f] separated by ':'.
            string regexUS = @"^\s*(" + ConnectionBuilderPrefix + @":)?([a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2})\s*$";
            // Unlike the printing connection, there is no multichannel form here. Both patterns
            // must yield at least 3 entries so that index 2 exists.
            List<string> matches = RegexUtil.GetMatches(regexUS, myData);
            if (matches.Count < 3)
            {
                string regexGeneric = @"^\s*(" + ConnectionBuilderPrefix + @":)?([^:]+)\s*$";
                matches = RegexUtil.GetMatches(regexGeneric, myData);
                if (matches.Count < 3)
                {
                    /* Otherwise, we just dont know what to do with it that the regexes recognize */
                    throw new NotMyConnectionDataException("BT Connection doesn't understand " + myData);
                }
            }

            /* The 0th entry is the entire match, the 2nd is the address */
            var helper = new BluetoothHelper();
            if (helper.IsWindows10())
            {
                // The connector is created for the status channel, using the default read
                // timeouts.
                string formattedMacAddress = helper.FormatMacAddress(matches[2]);
                this.zebraConnector = new BluetoothZebraConnectorImpl(formattedMacAddress, ConnectionChannel.Status);
                this.macAddress = formattedMacAddress;
                this.maxTimeoutForRead = DEFAULT_MAX_TIMEOUT_FOR_READ;
                this.timeToWaitForMoreData = DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA;
            }
            else
            {
                throw new ConnectionException("Operating system not supported for Bluetooth connections");
            }
        }

        /**
         * Creates a new <code>BluetoothStatusConnection</code> with the given MAC address.
         * 
         * @param macAddress The MAC address of a remote device. Must be in format "AA:AA:AA:AA:AA:AA".
         */
        public BluetoothStatusConnection(string macAddress) :
            this(macAddress, DEFAULT_MAX_TIMEOUT_FOR_READ, DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA)
        {
        }

        /**
         * Creates a new <code>BluetoothStatusConnection</code> with the given MAC address and settings timing parameters.
         * 
         * @param macAddress The MAC address of a remote device. Must be in format "AA:AA:AA:AA:AA:AA".
         * @param maxTimeoutForRead Number of milliseconds to block on a read before an exception is thrown
         * @param timeToWaitForMoreData Number of milliseconds to wait without reading data before returning
         * 
         */
        public BluetoothStatusConnection(string macAddress, int maxTimeoutForRead, int timeToWaitForMoreData) :
            this(new BluetoothZebraConnectorImpl(new BluetoothHelper().FormatMacAddress(macAddress), ConnectionChannel.Status), new BluetoothHelper().FormatMacAddress(macAddress), maxTimeoutForRead, timeToWaitForMoreData)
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
                // As with printing connections, only Windows 10 is accepted.
                throw new ConnectionException("Operating system not supported for Bluetooth connections");
            }
        }

        public override void Open()
        {
            base.Open();
            friendlyName = BluetoothDeviceHelper.GetFriendlyNameFromDevice(this.macAddress);
            // The reader wraps the input stream the base open set up, so it must be created after
            // base.Open.
            this.streamReader = new BluetoothStreamReader(this.inputStream.BaseStream);
        }

        public override void Close()
        {
            // When connected, closing waits 5 seconds so written data can flush before the link
            // drops.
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
            base.Close();
            // The reader is closed after the base connection, and the instance is kept rather than
            // cleared.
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
            // This reads the fields directly; the result is the same as using the properties.
            return "Bluetooth_STATUS:" + this.macAddress + ":" + this.friendlyName;
        }

        public override string SimpleConnectionName => this.MACAddress + ":" + this.FriendlyName;

        /**
        * @return the MAC Address of the printer these settings are tied to.
        */
        public string MACAddress => this.macAddress;

        /**
         * @return the FriendlyName of the printer these settings are tied to.
         */
        public string FriendlyName => this.friendlyName;

        /// <summary>
        /// This returns -1 when not connected.
        /// </summary>
        public override int BytesAvailable()
        {
            if (Connected)
            {
                return this.streamReader.BytesAvailable();
            }
            return -1;
        }

        /// <summary>
        /// A null or empty read is reported as -1.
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
                // When not connected this returns null.
                return this.streamReader.Read(maxBytesToRead);
            }
            return null;
        }
    }
}

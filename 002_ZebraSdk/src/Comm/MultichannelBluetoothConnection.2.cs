using System;
using System.Collections.Generic;
using System.Linq;
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Util.Internal;
using Zebra.Sdk.Util;

namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// Encapsulates a Bluetooth connection used for two-way communication, usually
    /// to a printer. Specifically, this connection provides both
    /// a printing channel and a status channel. This allows clients to
    /// send commands for processing as well as obtain status from the
    /// remote printer without the need to manage the sockets.
    /// </summary>
    public class MultichannelBluetoothConnection : MultichannelConnection
    {
        /** Prefix that should always show up in a connection string connecting via MultichannelBluetoothConnection */
        private String ConnectionBuilderPrefix => "BT_MULTI";
        /// <summary>
        /// The wait is in milliseconds, between opening the printing channel and opening the status
        /// channel.
        /// </summary>
        private static int STATUS_CHANNEL_OPEN_DELAY = 2000;

        /// <summary>
        /// The parsing matches BluetoothConnection's three patterns, but with the BT_MULTI prefix.
        /// </summary>
        protected MultichannelBluetoothConnection(ConnectionInfo connectionInfo) : base()
        {
            string myData = connectionInfo.GetMyData();
            // MACADDR is 6 pairs of [0-9,a-f] separated by ':'.
            string regexUS = @"^\s*(" + ConnectionBuilderPrefix + @":)?([a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2})\s*$";
            List<String> matches = RegexUtil.GetMatches(regexUS, myData);
            if (matches.Count < 3)
            {
                // We check for multichannel next
                string regexMultiChannel = @"(.*)mB=(.*?)&(.*)";
                matches = RegexUtil.GetMatches(regexMultiChannel, myData);
                if (!matches.Any())
                {
                    string regexGeneric = @"^\s*(" + ConnectionBuilderPrefix + @":)?([^:]+)\s*$";
                    matches = RegexUtil.GetMatches(regexGeneric, myData);
                    if (!matches.Any())
                    {
                        /* Otherwise, we just don't know what to do with it that the regexes recognize */
                        throw new NotMyConnectionDataException("Bluetooth Connection doesn't understand " + myData);
                    }
                }
            }

            /* The 0th entry is the entire match, the 2nd is the address */
            var helper = new BluetoothHelper();
            if (helper.IsWindows10())
            {
                // Both channels get the default read timeouts.
                this.Init(helper.FormatMacAddress(matches[2]), ConnectionA.DEFAULT_MAX_TIMEOUT_FOR_READ, ConnectionA.DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA, ConnectionA.DEFAULT_MAX_TIMEOUT_FOR_READ, ConnectionA.DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA);
            }
            else
            {
                throw new ConnectionException("Operating system not supported for Bluetooth connections");
            }
        }



        /**
         * Constructor for Multichannel
         * @param macAddress - Mac address for BT Multichannel connection
         */
        public MultichannelBluetoothConnection(String macAddress) : this(macAddress, ConnectionA.DEFAULT_MAX_TIMEOUT_FOR_READ, ConnectionA.DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA)
        {
        }
        /**
         * Creates a new <code>MultichannelBluetoothConnection</code> with the given timing parameters.
         * 
         * @param macAddress The MAC address of a remote device. Must be in format "AA:AA:AA:AA:AA:AA".
         * @param maxTimeoutForRead Number of milliseconds to block on a read before an exception is thrown
         * @param timeToWaitForMoreData Number of milliseconds to wait without reading data before returning
         * 
         */
        public MultichannelBluetoothConnection(String macAddress, int maxTimeoutForRead, int timeToWaitForMoreData) :
            this(macAddress, maxTimeoutForRead, timeToWaitForMoreData, maxTimeoutForRead, timeToWaitForMoreData)
        {
        }

        /**
         * Creates a new <code>MultichannelBluetoothConnection</code> with the given timing parameters.
         * 
         * @param macAddress The MAC address of a remote device. Must be in format "AA:AA:AA:AA:AA:AA".
         * @param printingChannelMaxTimeoutForRead Number of milliseconds to block on a read for the printing channel before an exception is thrown
         * @param printingChannelTimeToWaitForMoreData Number of milliseconds to wait without reading data for the printing channel before returning
         * @param statusChannelMaxTimeoutForRead Number of milliseconds to block on a read fo the statud channel before an exception is thrown
         * @param statusChannelTimeToWaitForMoreData Number of milliseconds to wait without reading data fo the status channel before returning
         */
        public MultichannelBluetoothConnection(String macAddress, int printingChannelMaxTimeoutForRead, int printingChannelTimeToWaitForMoreData, int statusChannelMaxTimeoutForRead, int statusChannelTimeToWaitForMoreData)
        {
            // Both channel connections are built here, so construction throws on systems other
            // than Windows 10.
            Init(macAddress, printingChannelMaxTimeoutForRead, printingChannelTimeToWaitForMoreData, statusChannelMaxTimeoutForRead, statusChannelTimeToWaitForMoreData);
        }

        public override void Open()
        {
            // Despite its name, this flag records whether at least one channel opened.
            bool numberOfTimesRetried = false;

            try
            {
                // If the printing channel fails, the status channel is still tried after the
                // delay.
                this.OpenPrintingChannel();

                /* Both can't succeed so if one succeeds set the boolean to succeed. */
                numberOfTimesRetried = true;
            }
            catch (ConnectionException)
            {
                // We are catching and not throwing here because for a status only printer
                // we still want to be able to open a connection. Scales will only have the
                // printing channel open and Printers can have either one or two channels open.
            }

            /* Give the device time before opening the status channel. */
            Sleeper.Sleep(STATUS_CHANNEL_OPEN_DELAY);

            try
            {
                OpenStatusChannel();

                /* Both can't succeed so if one succeeds set the boolean to succeed. */
                numberOfTimesRetried = true;
            }
            catch (ConnectionException)
            {
                // We still want to be able to connect to the printer if only the printing channel was connected.
            }

            /* If both the printing and status channels cannot be opened, then we should fail, since this connection type
             * specifically is intended for devices supporting both.
             */
            if (!numberOfTimesRetried)
            {
                // This throws only when both channels failed. With one channel open, it succeeds
                // silently.
                throw new ConnectionException("Could not open connection");
            }
        }

        /// <summary>
        /// Both channels are closed in turn. If the first close throws, the second is never
        /// reached.
        /// </summary>
        public override void Close()
        {
            /* Close settings connection */
            settings.Close();
            /* Close raw connection */
            raw.Close();
        }

        public override String ToString()
        {
            // The casts rely on Init always setting raw to a BluetoothConnection.
            return "Bluetooth_MULTI:" + ((BluetoothConnection)raw).MACAddress + ":" + ((BluetoothConnection)raw).FriendlyName;
        }

        public override String SimpleConnectionName => ((BluetoothConnection)raw).SimpleConnectionName;

        /// <summary>
        /// Both channels use the same MAC address, passed as given, with separate timeout settings.
        /// </summary>
        private void Init(String macAddress, int printingChannelMaxTimeoutForRead, int printingChannelTimeToWaitForMoreData, int statusChannelMaxTimeoutForRead, int statusChannelTimeToWaitForMoreData)
        {
            /* initialize printing channel */
            raw = new BluetoothConnection(macAddress, printingChannelMaxTimeoutForRead, printingChannelTimeToWaitForMoreData);

            /* initialize status channel */
            settings = new BluetoothStatusConnection(macAddress, statusChannelMaxTimeoutForRead, statusChannelTimeToWaitForMoreData);
        }
    }
}

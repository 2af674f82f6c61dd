namespace Zebra.Sdk.Comm.Internal
{
    using System;
    using Zebra.Sdk.Util.Internal;
    using Zebra.Sdk.Comm.Internal;

    /// <summary>
    /// A concrete implementation of ZebraConnector, to make a connection to a specified
    /// destination over the Bluetooth Radio transmitter
    /// </summary>
    internal class BluetoothZebraConnectorImpl : ZebraConnector
    {
        protected string macAddress;
        /// <summary>
        /// Defaults to the printing channel; only ConnectionChannel.Status selects the status
        /// channel.
        /// </summary>
        protected Guid channelId = BluetoothUuids.PRINTING_CHANNEL_ID;

        /// <summary>
        /// Create a new BluetoothZebraConnectorImpl
        /// </summary>
        /// <param name="macAddress">The mac address to connect to.  </param>
        /// <param name="channel">channel to connect to</param>
        public BluetoothZebraConnectorImpl(string macAddress, Zebra.Sdk.Comm.ConnectionChannel channel)
        {
            this.macAddress = macAddress;
            if (channel == Zebra.Sdk.Comm.ConnectionChannel.Status)
            {
                channelId = BluetoothUuids.STATUS_CHANNEL_ID;
            }
        }

        /// <summary>
        /// Opens a connection to the specified port/printer using the Bluetooth protocol.
        /// </summary>
        /// <returns>The opened, socket.</returns>
        /// <exception cref="Zebra.Sdk.Comm.ConnectionException">Thrown if an exception was encountered while opening
        /// a connection to the printer.</exception>
        public virtual ZebraSocket Open()
        {
            // Blocks on the async open; the link is both encrypted and authenticated, and errors
            // may arrive wrapped in AggregateException.
            return BluetoothDeviceHelper.OpenConnection(this.macAddress, this.channelId, Windows.Networking.Sockets.SocketProtectionLevel.BluetoothEncryptionWithAuthentication).Result;
        }
    }
}

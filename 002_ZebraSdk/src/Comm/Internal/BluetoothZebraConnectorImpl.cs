/*
 * Opens a Bluetooth socket to a MAC address on the printing service, or on the status service when
 * STATUS_CHANNEL is requested, and requires encryption with authentication.
 */
using System;
using Zebra.Sdk.Comm.Internal;
using Windows.Networking.Sockets;

namespace Zebra.Sdk.Comm.Internal
{
    internal class BluetoothZebraConnectorImpl : ZebraConnector
    {
        protected String macAddress;
        protected Guid channelId = BluetoothUuids.PRINTING_CHANNEL_ID;

        public BluetoothZebraConnectorImpl(String macAddress, ConnectionChannel channel)
        {
            this.macAddress = macAddress;
            if (channel == ConnectionChannel.STATUS_CHANNEL)
            {
                channelId = BluetoothUuids.STATUS_CHANNEL_ID;
            }
        }

        public virtual ZebraSocket Open()
        {
            // Blocks on the asynchronous open. Subclasses override this method to use a different
            // protection level.
            return BluetoothDeviceHelper.OpenConnection(macAddress, channelId, SocketProtectionLevel.BluetoothEncryptionWithAuthentication).Result;
        }
    }
}

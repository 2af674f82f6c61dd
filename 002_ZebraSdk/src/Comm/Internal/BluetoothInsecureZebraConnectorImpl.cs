/*
 * Opens a Bluetooth socket like its base connector, but at a protection level that keeps
 * encryption while allowing null authentication. The call blocks on the returned task.
 */
using System;
using Zebra.Sdk.Comm.Internal;
using Windows.Networking.Sockets;

namespace Zebra.Sdk.Comm.Internal
{
	class BluetoothInsecureZebraConnectorImpl : BluetoothZebraConnectorImpl
	{		
		public BluetoothInsecureZebraConnectorImpl(String macAddress, ConnectionChannel channel) : base(macAddress, channel)
		{
		}

		public override ZebraSocket Open()
		{
            return BluetoothDeviceHelper.OpenConnection(macAddress, channelId, SocketProtectionLevel.BluetoothEncryptionAllowNullAuthentication).Result;
		}   
	}
}

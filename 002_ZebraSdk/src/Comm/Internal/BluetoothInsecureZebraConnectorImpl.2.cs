/*
 * Open blocks on BluetoothDeviceHelper.OpenConnection, asking for encryption while allowing
 * unauthenticated pairing. Failures arrive wrapped in an AggregateException.
 */
using System.Runtime.ExceptionServices;
using Windows.Networking.Sockets;

namespace Zebra.Sdk.Comm.Internal
{
    class BluetoothInsecureZebraConnectorImpl : BluetoothZebraConnectorImpl
    {
        public BluetoothInsecureZebraConnectorImpl(string macAddress, ConnectionChannel channel) : base(macAddress, channel)
        {

        }

        public override ZebraSocket Open()
        {
            return BluetoothDeviceHelper.OpenConnection(macAddress, channelId, SocketProtectionLevel.BluetoothEncryptionAllowNullAuthentication).Result;
        }
    }
}

using System;
using System.IO;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Rfcomm;
using Windows.Networking.Sockets;

namespace Zebra.Sdk.Comm.Internal
{
    /// <summary>
    /// A WinRT stream socket on one RFCOMM service of a Bluetooth device. The socket owns the
    /// device it is given and disposes it on <see cref="Close"/>.
    /// </summary>
    internal class ZebraBluetoothSocket : ZebraSocket
    {
        private readonly RfcommDeviceService service;
        private readonly SocketProtectionLevel protectionLevel;
        private BluetoothDevice device;
        private StreamSocket socket;

        public ZebraBluetoothSocket(RfcommDeviceService service, SocketProtectionLevel protectionLevel, BluetoothDevice device)
        {
            this.service = service;
            this.protectionLevel = protectionLevel;
            this.device = device;
        }

        /// <summary>
        /// Connects to the service, blocking until the connection is made. A failure is thrown as
        /// raised by the socket, with its HResult.
        /// </summary>
        public void Connect()
        {
            socket = new StreamSocket();
            try
            {
                socket.ConnectAsync(service.ConnectionHostName, service.ConnectionServiceName, protectionLevel).AsTask().GetAwaiter().GetResult();
            }
            catch
            {
                socket.Dispose();
                socket = null;
                throw;
            }
        }

        /// <inheritdoc/>
        public void Close()
        {
            if (socket != null)
            {
                socket.Dispose();
                socket = null;
            }
            if (device != null)
            {
                device.Dispose();
                device = null;
            }
        }

        /// <inheritdoc/>
        public BinaryReader GetInputStream()
        {
            return new BinaryReader(socket.InputStream.AsStreamForRead(0));
        }

        /// <inheritdoc/>
        public BinaryWriter GetOutputStream()
        {
            return new BinaryWriter(socket.OutputStream.AsStreamForWrite(0));
        }
    }
}

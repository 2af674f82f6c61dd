namespace Zebra.Sdk.Comm.Internal
{
    using System;

    /// <summary>
    /// Service ids used as the channel id when opening a Bluetooth socket.
    /// </summary>
    internal class BluetoothUuids
    {
        public BluetoothUuids() { }

        /// <summary>
        /// The default APP ID for the generic status channel
        /// </summary>
        internal static readonly Guid STATUS_CHANNEL_ID = new Guid("AEB33570-0B7B-11E3-8FFD-0800200C9A66");

        /// <summary>
        /// The APP ID to use when opening a printing socket
        /// </summary>
        internal static readonly Guid PRINTING_CHANNEL_ID = new Guid("00001101-0000-1000-8000-00805F9B34FB");
    }
}

/*
 * Fixed service GUIDs that select the status or the printing channel. The printing one is the
 * standard Serial Port Profile UUID.
 */
using System;

namespace Zebra.Sdk.Comm.Internal
{
    internal class BluetoothUuids
    {
        internal static readonly Guid STATUS_CHANNEL_ID = new Guid("AEB33570-0B7B-11E3-8FFD-0800200C9A66");
        internal static readonly Guid PRINTING_CHANNEL_ID = new Guid("00001101-0000-1000-8000-00805F9B34FB");
    }
}

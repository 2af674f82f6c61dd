using System.IO;

namespace Zebra.Sdk.Comm.Internal
{
    /// <summary>
    /// A socket to a device, opened by a <see cref="ZebraConnector"/>.
    /// </summary>
    public interface ZebraSocket
    {
        /// <summary>
        /// Connects the socket.
        /// </summary>
        void Connect();

        /// <summary>
        /// Closes the socket and its streams.
        /// </summary>
        void Close();

        /// <summary>
        /// Returns a reader over the data the device sends.
        /// </summary>
        BinaryReader GetInputStream();

        /// <summary>
        /// Returns a writer to the device.
        /// </summary>
        BinaryWriter GetOutputStream();
    }
}

namespace Zebra.Sdk.Comm.Internal
{
    /// <summary>
    /// Opens a socket to a device over one transport.
    /// </summary>
    public interface ZebraConnector
    {
        /// <summary>
        /// Opens a connected socket to the device.
        /// </summary>
        /// <exception cref="ConnectionException">If the device cannot be reached.</exception>
        ZebraSocket Open();
    }
}

namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// The channel of a device a connection talks to.
    /// </summary>
    public enum ConnectionChannel
    {
        /// <summary>
        /// The channel that takes print jobs and commands.
        /// </summary>
        Printing,

        /// <summary>
        /// The channel that answers status and settings queries while the printing channel is busy.
        /// </summary>
        Status
    }
}

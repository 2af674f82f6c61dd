namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// A connection to the status channel of a device, for status and settings queries only.
    /// </summary>
    public interface StatusConnection : Connection
    {
    }
}

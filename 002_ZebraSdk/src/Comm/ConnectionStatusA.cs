namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// Base class of the connections to a device's status channel.
    /// </summary>
    public abstract class ConnectionStatusA : ConnectionA, StatusConnection
    {
    }
}

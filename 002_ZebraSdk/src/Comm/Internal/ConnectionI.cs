namespace Zebra.Sdk.Comm.Internal
{
    /// <summary>
    /// Marks a connection class of this library that talks to the device directly.
    /// </summary>
    internal interface ConnectionI
    {
    }
}

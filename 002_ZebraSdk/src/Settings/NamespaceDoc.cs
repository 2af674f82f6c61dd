namespace Zebra.Sdk.Settings
{
    // Remote/Discovery/ConnectionHandlerI.cs imports this namespace but uses none of its types; the
    // declaration lets that using directive resolve.
}

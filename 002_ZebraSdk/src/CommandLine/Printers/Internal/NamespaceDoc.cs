namespace Zebra.Sdk.CommandLine.Printers.Internal
{
    // ResetCommand.cs imports this namespace but uses none of its types; the declaration lets
    // that using directive resolve.
}

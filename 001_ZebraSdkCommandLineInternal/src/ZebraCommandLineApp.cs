/*
 * Supplies a Main method that passes its arguments unchanged to ZebraCommandLine.Main.
 */
namespace Zebra.Sdk.CommandLine.Internal
{
    internal class ZebraCommandLineApp
    {
        internal static void Main(string[] args)
        {
            ZebraCommandLine.Main(args);
        }
    }
}

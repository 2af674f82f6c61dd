namespace Zebra.Sdk.CommandLine.Internal
{
    /// <summary>
    /// Options, groups and argument ranges shared by the commands.
    /// </summary>
    /// <remarks>
    /// The short names are capitals (or -v), so they clash with no command's own options.
    /// </remarks>
    internal static class ZebraCommandConstants
    {
        /// <summary>
        /// The program name, as written at the start of usage lines and examples.
        /// </summary>
        public const string CMD_PREFIX = "ZebraCommandLine";

        /// <summary>
        /// The printer argument names a printer driver (connection string "USB:name").
        /// </summary>
        public static readonly Option DRIVER_OPTION = new Option("D", "driver", "Connect through the printer driver of this name");

        /// <summary>
        /// The printer argument is a USB device path (connection string "USB_DIRECT:path").
        /// </summary>
        public static readonly Option USB_OPTION = new Option("U", "usb", "Connect over direct USB to this device path");

        /// <summary>
        /// The printer argument is an address or host name (connection string "TCP:address[:port]").
        /// </summary>
        public static readonly Option TCP_OPTION = new Option("T", "tcp", "Connect over TCP to this address[:port]");

        /// <summary>
        /// The printer argument is a Bluetooth MAC address (connection string "BT:mac").
        /// </summary>
        public static readonly Option BLUETOOTH_OPTION = new Option("B", "bluetooth", "Connect over Bluetooth to this MAC address");

        /// <summary>
        /// Print progress messages. Every command accepts it.
        /// </summary>
        public static readonly Option VERBOSE_OPTION = new Option("v", "verbose", "Verbose output");

        /// <summary>
        /// Do not print the printer's response.
        /// </summary>
        public static readonly Option SILENT_OPTION = new Option("S", "silent", "Do not print the response");

        /// <summary>
        /// At most one connection type may be given.
        /// </summary>
        public static readonly OptionGroup TCP_USB_GROUP = new OptionGroup().CreateGroup(TCP_OPTION, USB_OPTION, DRIVER_OPTION, BLUETOOTH_OPTION);

        /// <summary>
        /// No positional argument.
        /// </summary>
        public static readonly CommandRange ZERO_ARG_RANGE = new CommandRange(0, 0);

        /// <summary>
        /// Exactly one positional argument.
        /// </summary>
        public static readonly CommandRange ONE_ARG_RANGE = new CommandRange(1, 1);

        /// <summary>
        /// Exactly two positional arguments.
        /// </summary>
        public static readonly CommandRange TWO_ARG_RANGE = new CommandRange(2, 2);
    }
}

/*
 * Implements the "config" subcommand, which prints configuration labels on a printer named by one
 * positional argument. The constructor registers the label-selection options and the shared
 * connection options. Run turns the address into a connection string and dispatches to the print
 * helpers, each of which writes a verbose message and then delegates to PrinterUtil. The
 * overridden members supply the help text, the expected argument range and the examples.
 */
using System;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;
using static Zebra.Sdk.CommandLine.Internal.ZebraCommandConstants;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /**
     * ConfigLabelCommand defines the behavior for the config subcommand.
     */
    class ConfigLabelCommand : Command
    {
        /// <summary>
        /// Position of the printer address among the positional arguments; Run reads only this one.
        /// </summary>
        private const int PRINTER_INDEX = 0;

        private static Option CONFIG_OPTION = new Option("c", "config", "Print the default configuration label");
        private static Option NETWORK_OPTION = new Option("n", "network", "Print the network configuration label");
        private static Option FILE_OPTION = new Option("f", "files", "Print the directory listing");
        private static Option ALL_OPTION = new Option("a", "all", "Print the default configuration, directory listing, and network configuration labels");

        /**
        * {@inheritDoc}
        */
        public ConfigLabelCommand() : base()
        {
            // The four label options are registered one by one and then bundled into one
            // OptionGroup below; DRIVER, USB, TCP and BLUETOOTH come from ZebraCommandConstants
            // and are shared with other commands.
            options.Add(CONFIG_OPTION);
            options.Add(NETWORK_OPTION);
            options.Add(FILE_OPTION);
            options.Add(ALL_OPTION);
            options.Add(DRIVER_OPTION);
            options.Add(USB_OPTION);
            options.Add(TCP_OPTION);
            options.Add(BLUETOOTH_OPTION);
            // CreateGroup receives exactly the four label options, so -c, -n, -f and -a form one
            // set, while TCP_USB_GROUP adds the shared connection grouping.
            groups.Add(new OptionGroup().CreateGroup(CONFIG_OPTION, NETWORK_OPTION, FILE_OPTION, ALL_OPTION));
            groups.Add(TCP_USB_GROUP);
        }

        /**
        * {@inheritDoc}
        */
        public override string CommandName
        {
            get
            {
                return "config";
            }
        }

        /**
        * {@inheritDoc}
        */
        public override string Description
        {
            get
            {
                return "Prints the configuration label.";
            }
        }

        /**
        * {@inheritDoc}
        */
        public override void Run(ParsedArguments opts)
        {
            // the address of the printer we are connecting to
            String address = opts.GetArg(PRINTER_INDEX);
            // The PrinterUtil calls receive the connection string, not the raw address, which is
            // kept only for the verbose messages.
            String connectionString = GetConnectionFromArgs(opts, address);

            // -n option
            if (opts.ContainsOption(NETWORK_OPTION))
            {
                PrintNetworkConfigLabel(address, connectionString);
                return;
            }

            // -f option
            if (opts.ContainsOption(FILE_OPTION))
            {
                PrintDirectoryLabel(address, connectionString);
                return;
            }

            // -a option
            if (opts.ContainsOption(ALL_OPTION))
            {
                // -a prints the default configuration, then the directory listing, then the
                // network label, each through its own PrinterUtil call with the same connection
                // string; if an earlier call throws, the later labels are not printed.
                PrintDefaultConfigLabel(address, connectionString);
                PrintDirectoryLabel(address, connectionString);
                PrintNetworkConfigLabel(address, connectionString);
                return;
            }

            // Default print action
            PrintDefaultConfigLabel(address, connectionString);
        }

        /**
        * Prints the default printer configuration label.
        *
        * @throws ConnectionException
        *             if something bad happens while sending data to the connection
        */
        private void PrintDefaultConfigLabel(string address, string connectionString)
        {
            // The address only appears in the message; the label request itself goes out through
            // connectionString.
            VerboseFormatPrint("Printing default configuration label on {0}\n", address);
            PrinterUtil.PrintConfigLabel(connectionString);
        }

        /**
        * Prints the directory listing of the printer.
        *
        * @throws ConnectionException
        *             if something bad happens while sending data to the connection
        */
        private void PrintDirectoryLabel(string address, string connectionString)
        {
            VerboseFormatPrint("Printing directory listing on {0}\n", address);
            PrinterUtil.PrintDirectoryLabel(connectionString);
        }

        /**
        * Prints the network configuration label.
        *
        * @throws ConnectionException
        *             if something bad happens while sending data to the connection
       */
        private void PrintNetworkConfigLabel(string address, string connectionString)
        {
            VerboseFormatPrint("Printing network configuration label on {0}\n", address);
            PrinterUtil.PrintNetworkConfigLabel(connectionString);
        }

        /**
        * {@inheritDoc}
        */
        override public string HelpMessage
        {
            get
            {
                // Passes a custom usage line, with the printer as the single required positional
                // argument, to the base help builder.
                return GetDefaultHelpWithCustomUsage(
                    "usage: " + CMD_PREFIX + " " + CommandName + " <printer> [<options>]\n"
                );
            }
        }

        /**
        * {@inheritDoc}
        */
        protected override CommandRange ExpectedArgRange
        {
            get
            {
                // Matches Run, which reads one positional argument: the printer at PRINTER_INDEX.
                return ONE_ARG_RANGE;
            }
        }

        /**
        * {@inheritDoc}
        */
        public override String GetExamples()
        {
            var sb = new System.Text.StringBuilder();

            sb.Append("Print a config label via ZDesigner Driver connected printer\n");
            // Each example pairs a description with a command line built from CMD_PREFIX,
            // CommandName and the option's LongName, so renamed options show up in the examples
            // automatically.
            sb.Append(String.Format("\t{0} {1} \"ZDesigner QLn320\" --{2}\n", CMD_PREFIX, CommandName, DRIVER_OPTION.LongName));

            sb.Append("Print a config label via Bluetooth connected printer\n");
            sb.Append(String.Format("\t{0} {1} 11:22:33:44:55:66 --{2}\n", CMD_PREFIX, CommandName, BLUETOOTH_OPTION.LongName));

            sb.Append("Print directory listing on a printer\n");
            sb.Append(String.Format("\t{0} {1} 1.2.3.4 --{2}\n", CMD_PREFIX, CommandName, FILE_OPTION.LongName));

            sb.Append(String.Format("Print network configuration via port 6101\n"));
            sb.Append(String.Format("\t{0} {1} 1.2.3.4:6101 --{2}\n", CMD_PREFIX, CommandName, NETWORK_OPTION.LongName));

            sb.Append(String.Format("Print all labels on a printer with verbose mode\n"));
            sb.AppendFormat("\t{0} {1} 1.2.3.4 --{2} --{3}\n", CMD_PREFIX, CommandName, ALL_OPTION.LongName, VERBOSE_OPTION.LongName);
            
            sb.Append(String.Format("Print all labels on a printer with verbose mode via Driverless USB\n"));
            // The final example has no trailing newline, so the returned text ends on this command
            // line.
            sb.AppendFormat("\t{0} {1} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" --{2} --{3}",
                CMD_PREFIX, CommandName, ALL_OPTION.LongName, VERBOSE_OPTION.LongName);
            return sb.ToString();
        }
    }
}

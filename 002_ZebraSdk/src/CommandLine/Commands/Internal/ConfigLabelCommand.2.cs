/*
 * Implements the "config" command, which prints one or more of a printer's built-in labels: the
 * default configuration, the file directory listing, or the network configuration. Run takes the
 * single printer argument and turns it into a connection string with the base class's
 * GetConnectionFromArgs. It then picks which labels to print from the selected option. Each
 * private helper writes a verbose message naming the address and then passes the connection string
 * to PrinterUtil. The constructor registers the label options and the shared connection options
 * for the base class's argument parsing.
 */
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Util.Internal;
using static Zebra.Sdk.CommandLine.Internal.ZebraCommandConstants;
using Zebra.Sdk.Printer;
using System;
using System.Text;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /// <summary>
    /// A class for issuing config label commands.
    /// </summary>
    internal class ConfigLabelCommand : Command
    {
        /// <summary>
        /// Position of the printer address among the positional arguments; Run reads only this one.
        /// </summary>
        private const int PRINTER_INDEX = 0;
        private static Option CONFIG_OPTION = new Option("c", "config", "Print the default configuration label");
        private static Option NETWORK_OPTION = new Option("n", "network", "Print the network configuration label");
        private static Option FILE_OPTION = new Option("f", "files", "Print the directory listing");
        private static Option ALL_OPTION = new Option("a", "all", "Print the default configuration, directory listing, and network configuration labels");

        #region Contructor

        public ConfigLabelCommand()
        {
            options.Add(CONFIG_OPTION);
            options.Add(NETWORK_OPTION);
            options.Add(FILE_OPTION);
            options.Add(ALL_OPTION);
            options.Add(DRIVER_OPTION);
            options.Add(USB_OPTION);
            options.Add(TCP_OPTION);
            options.Add(BLUETOOTH_OPTION);
            // The four label options are registered together as one group, apart from the shared
            // connection group TCP_USB_GROUP.
            groups.Add(new OptionGroup().CreateGroup(CONFIG_OPTION, NETWORK_OPTION, FILE_OPTION, ALL_OPTION));
            groups.Add(TCP_USB_GROUP);
        }

        #endregion Contructor

        #region implemented abstract members of Command

        public override string CommandName
        {
            get { return "config"; }
        }

        public override string Description
        {
            get { return "Prints the configuration label."; }
        }

        public override void Run(ParsedArguments opts)
        {
            // The raw address is kept separately from the connection string so the verbose
            // messages can show what the user typed.
            string address = opts.GetArg(PRINTER_INDEX);
            string connectionString = GetConnectionFromArgs(opts, address);

            // Options are tested in a fixed order and the first match wins: with both --network
            // and --all, only the network label prints. CONFIG_OPTION is never tested itself; it
            // and a bare command both fall to the final else and print the default label.
            if (opts.ContainsOption(NETWORK_OPTION))
            {
                PrintNetworkConfigLabel(address, connectionString);
            }
            else if (opts.ContainsOption(FILE_OPTION))
            {
                PrintDirectoryLabel(address, connectionString);
            }
            else if (opts.ContainsOption(ALL_OPTION))
            {
                // With --all the labels print in this order: default configuration, directory
                // listing, network configuration. Each helper makes its own PrinterUtil call with
                // the same connection string.
                PrintDefaultConfigLabel(address, connectionString);
                PrintDirectoryLabel(address, connectionString);
                PrintNetworkConfigLabel(address, connectionString);
            }
            else
            {
                PrintDefaultConfigLabel(address, connectionString);
            }
        }

        /// <summary>
        /// Prints the default configuration label.
        /// </summary>
        /// <param name="address">The printer address.</param>
        /// <param name="connectionString">The connection string for the printer</param>
        private void PrintDefaultConfigLabel(String address, String connectionString)
        {
            // The message shows the address rather than the connection string.
            VerboseFormatPrint("Printing default configuration label on {0}\n", address);
            PrinterUtil.PrintConfigLabel(connectionString);
        }

        /// <summary>
        /// Prints the file directory listing.
        /// </summary>
        /// <param name="address">The printer address.</param>
        /// <param name="connectionString">The connection string for the printer</param>
        private void PrintDirectoryLabel(String address, String connectionString)
        {
            VerboseFormatPrint("Printing directory listing on {0}\n", address);
            PrinterUtil.PrintDirectoryLabel(connectionString);
        }

        /// <summary>
        /// Prints the network configuration label.
        /// </summary>
        /// <param name="address">The printer address.</param>
        /// <param name="connectionString">The connection string for the printer</param>
        private void PrintNetworkConfigLabel(String address, String connectionString)
        {
            VerboseFormatPrint("Printing network configuration label on {0}\n", address);
            PrinterUtil.PrintNetworkConfigLabel(connectionString);
        }

        public override string HelpMessage
        {
            // Passes a usage line of the form "<prefix> config <printer> [<options>]" to the base
            // help builder, which adds the rest of the help text.
            get { return GetDefaultHelpWithCustomUsage(String.Format("usage: {0} {1} <printer> [<options>]\n", CMD_PREFIX, CommandName)); }
        }

        #endregion implements abstract members of Command

        /// <inheritdoc/>
        protected override Range ExpectedArgRange
        {
            // Tells the base class how many positional arguments to accept; Run relies on index 0
            // being present.
            get { return ONE_ARG_RANGE; }
        }

        /// <inheritdoc/>
        public override String GetExamples()
        {
            // Each example is a description line followed by a tab-indented command built from
            // CMD_PREFIX, CommandName and the options' long names, so renaming an option also
            // changes this text.
            StringBuilder examples = new StringBuilder();

            examples.Append("Print a config label via ZDesigner Driver connected printer\n");
            examples.AppendFormat("\t{0} {1} \"ZDesigner QLn320\" --{2}\n", CMD_PREFIX, CommandName, DRIVER_OPTION.LongName);

            examples.Append("Print a config label via Bluetooth connected printer\n");
            examples.AppendFormat("\t{0} {1} 11:22:33:44:55:66 --{2}\n", CMD_PREFIX, CommandName, BLUETOOTH_OPTION.LongName);

            examples.Append("Print directory listing on a printer\n");
            examples.AppendFormat("\t{0} {1} 1.2.3.4 --{2}\n", CMD_PREFIX, CommandName, FILE_OPTION.LongName);

            examples.Append("Print network configuration via port 6101\n");
            examples.AppendFormat("\t{0} {1} 1.2.3.4:6101 --{2}\n", CMD_PREFIX, CommandName, NETWORK_OPTION.LongName);

            examples.Append("Print all labels on a printer with verbose mode\n");
            examples.AppendFormat("\t{0} {1} 1.2.3.4 --{2} --{3}\n", CMD_PREFIX, CommandName, ALL_OPTION.LongName, VERBOSE_OPTION.LongName);

            examples.Append("Print all labels on a printer with verbose mode via Driverless USB\n");
            // The last example has no trailing newline, so the returned text ends without one.
            examples.AppendFormat("\t{0} {1} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" --{2} --{3}",
                                    CMD_PREFIX, CommandName, ALL_OPTION.LongName, VERBOSE_OPTION.LongName);

            return examples.ToString();
        }
    }
}

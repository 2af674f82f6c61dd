/*
 * Implements the "default" command, which restores printer settings, network settings or both on
 * one printer. Run resolves the single positional argument to a connection string once. It then
 * runs one branch, checking the printer, network and all options in that order. Each branch goes
 * through the private helpers, which log the step in verbose mode and call the matching
 * PrinterUtil restore. The three restore options form their own option group, next to the shared
 * connection options.
 */
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer.Internal;
using Zebra.Sdk.Util.Internal;
using System;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /// <summary>
    /// Represents a default settings command that, when ran, defaults various settings on the printer.
    /// </summary>
    internal class DefaultSettingsCommand : Command
    {
        /// <summary>
        /// Options specific to this command, each with a short name, a long name and a description;
        /// they are static and are added in the constructor.
        /// </summary>
        private static Option PRINTER_OPTION = new Option("p", "printer", "Default printer");
        private static Option NETWORK_OPTION = new Option("n", "network", "Default network");
        private static Option ALL_OPTION = new Option("a", "all", "Default all");
        /// <summary>
        /// The printer is the only positional argument, matching the one-argument range declared
        /// below.
        /// </summary>
        private static int CONNECTION_ARG_INDEX = 0;

        public DefaultSettingsCommand()
        {
            options.Add(PRINTER_OPTION);
            options.Add(NETWORK_OPTION);
            options.Add(ALL_OPTION);
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);

            // Puts the printer, network and all options in one group, separate from the
            // connection-type group added next.
            this.groups.Add(new OptionGroup().CreateGroup(PRINTER_OPTION, NETWORK_OPTION, ALL_OPTION));
            this.groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        public override String CommandName => "default";

        public override String Description => "Restore printer defaults.";

        public override void Run(ParsedArguments opts)
        {
            String address = opts.GetArg(CONNECTION_ARG_INDEX);
            // Resolved once before the branches, so the --all case reuses the same connection
            // string for both restores.
            String connectionString = GetConnectionFromArgs(opts, address);

            // Checks run in the order printer, network, all, and only the first match runs; for
            // example, --network --all restores only the network settings.
            if (opts.ContainsOption(PRINTER_OPTION))
            {
                RestoreDefaults(address, connectionString);
            }
            else if (opts.ContainsOption(NETWORK_OPTION))
            {
                RestoreNetworkDefaults(address, connectionString);
            }
            else if (opts.ContainsOption(ALL_OPTION))
            {
                // For --all, printer defaults are restored first and network defaults second, both
                // on the same connection string.
                RestoreDefaults(address, connectionString);
                RestoreNetworkDefaults(address, connectionString);
            }
            else
            {
                // With none of the three options, nothing is sent to the printer; the message goes
                // to standard output and Run returns normally instead of throwing.
                Console.WriteLine("Must specify printer, network, or all option.");
            }
        }

        /// <summary>
        /// The raw address is used in the log message and the resolved connection string in the
        /// call, so verbose output shows what the user typed.
        /// </summary>
        private void RestoreNetworkDefaults(String address, String connectionString)
        {
            VerboseFormatPrint("Restoring network defaults on {0}\n", address);
            Printer.PrinterUtil.RestoreNetworkDefaults(connectionString);
        }

        /// <summary>
        /// Same pattern as RestoreNetworkDefaults, but calls RestorePrinterDefaults and logs "print
        /// defaults".
        /// </summary>
        private void RestoreDefaults(String address, String connectionString)
        {
            VerboseFormatPrint("Restoring print defaults on {0}\n", address);
            Printer.PrinterUtil.RestorePrinterDefaults(connectionString);
        }

        /// <see cref="Zebra.Sdk.CommandLine.Commands.Internal.Command.ExpectedArgRange"/>
        protected override CommandRange ExpectedArgRange => ZebraCommandConstants.ONE_ARG_RANGE;

        /// <summary>
        /// Usage line for the help text; the printer argument is required and the options are
        /// optional.
        /// </summary>
        public override String HelpMessage =>
            GetDefaultHelpWithCustomUsage($"usage:{ZebraCommandConstants.CMD_PREFIX} {CommandName} <printer> [<options>]\n");

        /// <summary>
        /// One example per restore option, then examples for the driver, direct USB and Bluetooth
        /// connections with verbose mode.
        /// </summary>
        public override string GetExamples()
        {
            return new System.Text.StringBuilder()
                .Append("Default the printer\n")
                .AppendFormat($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} 192.168.1.2 --{PRINTER_OPTION.LongName}\n")
                .Append("Default the network\n")
                .AppendFormat($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} 192.168.1.2 --{NETWORK_OPTION.LongName}\n")
                .Append("Default the printer and network\n")
                .AppendFormat($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} 192.168.1.2 --{ALL_OPTION.LongName}\n")
                .Append("Default the printer via ZDesigner Driver using verbose mode\n")
                .AppendFormat($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} \"ZDesigner QLn320\" --{PRINTER_OPTION.LongName} --{ZebraCommandConstants.DRIVER_OPTION.LongName} --{ZebraCommandConstants.VERBOSE_OPTION.LongName}\n")
                .Append("Default the printer via Driverless USB using verbose mode\n")
                .AppendFormat($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" --{PRINTER_OPTION.LongName} --{ZebraCommandConstants.VERBOSE_OPTION.LongName}\n")
                .Append("Default the printer via Bluetooth using verbose mode\n")
                .AppendFormat($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} 11:22:33:44:55:66 --{PRINTER_OPTION.LongName} --{ZebraCommandConstants.VERBOSE_OPTION.LongName}")
                .ToString();
        }
    }
}

/*
 * Restores printer settings, network settings or both on one printer. Run builds the connection
 * string once and dispatches on the printer, network and all flags to two private helpers. Each
 * helper logs the plain address and calls PrinterUtil with the connection string. The all flag
 * runs printer defaults first, then network defaults.
 */
using System;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal {
    internal class DefaultSettingsCommand : Command {
        /// <summary>
        /// These three flags take no argument; Run only tests whether each is present.
        /// </summary>
        private static Option PRINTER_OPTION = new Option("p", "printer", "Default printer");
        private static Option NETWORK_OPTION = new Option("n", "network", "Default network");
        private static Option ALL_OPTION = new Option("a", "all", "Default all");
        /// <summary>
        /// Position of the printer address, the single positional argument declared by
        /// ExpectedArgRange.
        /// </summary>
        private static int CONNECTION_ARG_INDEX = 0;

        public DefaultSettingsCommand() {
            options.Add(PRINTER_OPTION);
            options.Add(NETWORK_OPTION);
            options.Add(ALL_OPTION);
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);
            // Groups the three restore flags; Run still applies its own order if more than one
            // arrives.
            groups.Add(new OptionGroup().CreateGroup(new Option[] { PRINTER_OPTION, NETWORK_OPTION, ALL_OPTION }));
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        public override string CommandName {
            get {
                return "default";
            }
        }

        public override string Description {
            get {
                return "Restore printer defaults.";
            }
        }

        public override void Run(ParsedArguments opts) {
            String connection = opts.GetArg(CONNECTION_ARG_INDEX);
            // The connection string is built before any flag is checked, so it is resolved even
            // when no flag was given.
            String connectionString = GetConnectionFromArgs(opts, connection);
            // Flags are checked in the order printer, network, all: with both --printer and
            // --network, only printer defaults are restored.
            if (opts.ContainsOption(PRINTER_OPTION)) {
                RestoreDefaults(connection, connectionString);
            } else if (opts.ContainsOption(NETWORK_OPTION)) {
                RestoreNetworkDefaults(connection, connectionString);
            } else if (opts.ContainsOption(ALL_OPTION)) {
                // Printer defaults are restored before network defaults; if the first call throws,
                // the network reset never runs.
                RestoreDefaults(connection, connectionString);
                RestoreNetworkDefaults(connection, connectionString);
            } else {
                // With no flag the command prints this message and returns normally instead of
                // throwing.
                System.Console.WriteLine("Must specify printer, network, or all option.");
            }
        }

        /// <summary>
        /// address feeds only the verbose message; the connection string is what PrinterUtil
        /// receives.
        /// </summary>
        private void RestoreNetworkDefaults(String address, String connectionString) {
            VerboseFormatPrint("Restoring network defaults on {0}\n", address);
            PrinterUtil.RestoreNetworkDefaults(connectionString);
        }

        /// <summary>
        /// Same pattern as the network helper, but it calls the printer-defaults restore.
        /// </summary>
        private void RestoreDefaults(String address, String connectionString) {
            VerboseFormatPrint("Restoring print defaults on {0}\n", address);
            PrinterUtil.RestorePrinterDefaults(connectionString);
        }

        public override String HelpMessage {
            get {
                return GetDefaultHelpWithCustomUsage(String.Format("usage:{0} {1} <printer> [<options>]\n",
                    ZebraCommandConstants.CMD_PREFIX, CommandName));
            }
        }
        protected override Range ExpectedArgRange {
            get {
                return ZebraCommandConstants.ONE_ARG_RANGE;
            }
        }

        /// <summary>
        /// Each example pairs a description with a tab-indented command line; the last line has no
        /// trailing newline.
        /// </summary>
        public override String GetExamples() {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append("Default the printer\n");
            builder.AppendFormat("\t{0} {1} 192.168.1.2 --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, PRINTER_OPTION.LongName);
            builder.Append("Default the network\n");
            builder.AppendFormat("\t{0} {1} 192.168.1.2 --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, NETWORK_OPTION.LongName);
            builder.Append("Default the printer and network\n");
            builder.AppendFormat("\t{0} {1} 192.168.1.2 --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, ALL_OPTION.LongName);
            builder.Append("Default the printer via ZDesigner Driver using verbose mode\n");
            builder.AppendFormat("\t{0} {1} \"ZDesigner QLn320\" --{2} --{3} --{4}\n",
                    ZebraCommandConstants.CMD_PREFIX, CommandName, PRINTER_OPTION.LongName, ZebraCommandConstants.DRIVER_OPTION.LongName, ZebraCommandConstants.VERBOSE_OPTION.LongName);
            builder.Append("Default the printer via Driverless USB using verbose mode\n");
            builder.AppendFormat("\t{0} {1} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" --{2} --{3}\n",
                    ZebraCommandConstants.CMD_PREFIX, CommandName, PRINTER_OPTION.LongName, ZebraCommandConstants.VERBOSE_OPTION.LongName);
            builder.Append("Default the printer via Bluetooth using verbose mode\n");
            builder.AppendFormat("\t{0} {1} 11:22:33:44:55:66 --{2} --{3}",
                    ZebraCommandConstants.CMD_PREFIX, CommandName, PRINTER_OPTION.LongName, ZebraCommandConstants.VERBOSE_OPTION.LongName);
            return builder.ToString();
        }
    }
}

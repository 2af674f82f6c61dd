/*
 * Prints status information for a printer reached over the transport chosen by the connection
 * options. Run looks for one of three report options in a fixed order (port, then printer, then
 * odometer) and falls back to a one-line quick status when none is given. Each branch builds the
 * connection string from the first argument with GetConnectionFromArgs, asks PrinterUtil for its
 * report and writes the result to the console one entry per line.
 */
using System;
using System.Collections.Generic;
using Zebra.Sdk.CommandLine;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /// <summary>
    /// Retrieves the status of the printer.
    /// TCP, USB, USB Driver, and Bluetooth are supported.
    /// </summary>
    internal class StatusCommand : Command
    {
        /// <summary>
        /// The three report options take no argument and are placed together in one option group by
        /// the constructor.
        /// </summary>
        private static Option PORT_OPTION = new Option("r", "portstatus", "Port Status");

        private static Option PRINTER_OPTION = new Option("p", "printer", "Printer Status");

        private static Option ODOMETER_OPTION = new Option("o", "odometer", "Odometer status");

        /// <summary>
        /// Position of the printer connection among the positional arguments.
        /// </summary>
        private static readonly int CONNECTION_ARG_INDEX = 0;

        public StatusCommand() : base()
        {
            options.Add(PRINTER_OPTION);
            options.Add(PORT_OPTION);
            options.Add(ODOMETER_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);
            // Whatever this group enforces, Run's if chain honours only the first match in the
            // order port, printer, odometer.
            groups.Add(new OptionGroup().CreateGroup(PORT_OPTION, PRINTER_OPTION, ODOMETER_OPTION));
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        public override string CommandName
        {
            get { return "status"; }
        }

        public override string Description
        {
            get { return "Retrieve the status of the printer."; }
        }

        public override void Run(ParsedArguments opts)
        {
            // The raw argument is kept and translated inside each branch, so only the chosen
            // report builds a connection string.
            String connection = opts.GetArg(CONNECTION_ARG_INDEX);
            if (opts.ContainsOption(PORT_OPTION))
            {
                VerbosePrint("Retrieving port status");
                // Each TcpPortStatus is printed through its ToString, one line per entry, and an
                // empty list prints nothing.
                List<TcpPortStatus> tcpStatus = PrinterUtil.GetPortStatus(GetConnectionFromArgs(opts, connection));

                foreach (TcpPortStatus p in tcpStatus)
                {
                    Console.WriteLine(p);
                }
            }
            else if (opts.ContainsOption(PRINTER_OPTION))
            {
                VerbosePrint("Retrieving printer status");
                // Each status string is written as its own line.
                List<String> printerStatus = PrinterUtil.GetPrinterStatus(GetConnectionFromArgs(opts, connection));

                foreach (String status in printerStatus)
                {
                    Console.WriteLine(status);
                }
            }
            else if (opts.ContainsOption(ODOMETER_OPTION))
            {
                VerbosePrint("Retrieving odometer status");
                // Same pattern as the printer status branch: one console line per odometer entry.
                List<String> odometerInformation = PrinterUtil.GetOdometerStatus(GetConnectionFromArgs(opts, connection));

                foreach (String odometerStatus in odometerInformation)
                {
                    Console.WriteLine(odometerStatus);
                }
            }
            else
            {
                VerbosePrint("Retrieving quick status");
                // Default when no report option is present: a single line from QuickStatus.
                Console.WriteLine(PrinterUtil.QuickStatus(GetConnectionFromArgs(opts, connection)));
            }
        }

        protected override CommandRange ExpectedArgRange
        {
            get { return ZebraCommandConstants.ONE_ARG_RANGE; }
        }

        public override string HelpMessage
        {
            get { return GetDefaultHelpWithCustomUsage($"usage: {ZebraCommandConstants.CMD_PREFIX} {CommandName} <printer> [<options>]\n"); }
        }

        public override string GetExamples()
        {
            var builder = new System.Text.StringBuilder();
            builder.Append("Get the status for a printer at 10.3.4.5\n");
            builder.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} 10.3.4.5\n");
            builder.Append("Get the port status for a printer at XXB1234\n");
            builder.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} XXB1234 --{PORT_OPTION.LongName}\n");
            builder.Append("Get the status for a printer via ZDesigner Driver\n");
            builder.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} \"ZDesigner QLn320\" --{ZebraCommandConstants.DRIVER_OPTION.LongName}\n");
            builder.Append("Get the status for a printer via Driverless USB\n");
            builder.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\"\n");
            builder.Append("Get the status for a printer via Bluetooth\n");
            builder.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} BT:11:22:33:44:55:66");
            return builder.ToString();
        }
    }
}

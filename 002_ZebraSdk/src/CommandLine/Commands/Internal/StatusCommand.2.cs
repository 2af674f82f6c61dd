/*
 * Implements the "status" command, which reads one kind of status from a printer and writes it to
 * the console. Run checks the port, printer and odometer options in that order and acts on the
 * first one present. With none of them it prints the quick status. Every branch resolves the
 * connection from the first argument through GetConnectionFromArgs and hands it to a PrinterUtil
 * call. The array results are written one entry per line.
 */
using System;
using System.Text;
using Zebra.Sdk.CommandLine;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;
using Range = Zebra.Sdk.Util.Internal.Range;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    internal class StatusCommand : Command
    {
        private static readonly int CONNECTION_ARG_INDEX = 0;
        /// <summary>
        /// PORT_OPTION, PRINTER_OPTION and ODOMETER_OPTION are flags with no value, and the
        /// constructor places all three in one option group.
        /// </summary>
        private static Option PORT_OPTION = new Option("r", "portstatus", "Port Status");
        private static Option PRINTER_OPTION = new Option("p", "printer", "Printer Status");
        private static Option ODOMETER_OPTION = new Option("o", "odometer", "Odometer status");

        public StatusCommand()
        {
            options.Add(PRINTER_OPTION);
            options.Add(PORT_OPTION);
            options.Add(ODOMETER_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);
            // Groups the three status-kind options together, separately from the shared TCP/USB
            // transport group.
            groups.Add(new OptionGroup().CreateGroup(new Option[] { PORT_OPTION, PRINTER_OPTION, ODOMETER_OPTION }));
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        public override String CommandName { get { return "status"; } }

        public override String Description { get { return "Retrieve the status of the printer."; } }

        public override void Run(ParsedArguments opts)
        {
            String connection = opts.GetArg(CONNECTION_ARG_INDEX);

            // The order of checks decides which status is shown: if several kind options reach
            // Run, port wins over printer, and printer wins over odometer.
            if (opts.ContainsOption(PORT_OPTION))
            {
                VerbosePrint("Retrieving port status");
                TcpPortStatus[] portStatus = PrinterUtil.GetPortStatus(GetConnectionFromArgs(opts, connection));
                // Each TcpPortStatus goes through Console.WriteLine, which prints its ToString
                // result. An empty array prints nothing.
                foreach (TcpPortStatus status in portStatus)
                {
                    Console.WriteLine(status);
                }
            }
            else if (opts.ContainsOption(PRINTER_OPTION))
            {
                VerbosePrint("Retrieving printer status");
                String[] printerStatus = PrinterUtil.GetPrinterStatus(GetConnectionFromArgs(opts, connection));
                foreach (String status in printerStatus)
                {
                    Console.WriteLine(status);
                }
            }
            else if (opts.ContainsOption(ODOMETER_OPTION))
            {
                VerbosePrint("Retrieving odometer status");
                // The odometer call also returns strings and reuses the printer-status variable
                // name. Each entry is printed on its own line.
                String[] printerStatus = PrinterUtil.GetOdometerStatus(GetConnectionFromArgs(opts, connection));
                foreach (String status in printerStatus)
                {
                    Console.WriteLine(status);
                }
            }
            else
            {
                VerbosePrint("Retrieving quick status");
                // This is the default when no kind option is given. QuickStatus returns a single
                // value that is printed on one line.
                Console.WriteLine(PrinterUtil.QuickStatus(GetConnectionFromArgs(opts, connection)));
            }
        }

        protected override Range ExpectedArgRange
        {
            get
            {
                // The printer is the only positional argument; the status kind is chosen only by
                // options.
                return ZebraCommandConstants.ONE_ARG_RANGE;
            }
        }

        public override String HelpMessage
        {
            get
            {
                return GetDefaultHelpWithCustomUsage("usage: " + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " <printer> [<options>]\n");
            }
        }

        public override String GetExamples()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Get the status for a printer at 10.3.4.5\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " 10.3.4.5\n");
            sb.Append("Get the port status for a printer at XXB1234\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " XXB1234 --" + PORT_OPTION.LongName + "\n");
            sb.Append("Get the status for a printer via ZDesigner Driver\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " \"ZDesigner QLn320\" --" + ZebraCommandConstants.DRIVER_OPTION.LongName + "\n");
            sb.Append("Get the status for a printer via Driverless USB\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\"\n");
            sb.Append("Get the status for a printer via Bluetooth\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " BT:11:22:33:44:55:66");
            return sb.ToString();
        }
    }
}

/*
 * Implements the "clock" command, which sets a printer's real-time clock through
 * PrinterUtil.SetClock. The single positional argument is the printer, resolved by
 * GetConnectionFromArgs. The time string is either the --time option value, passed on unchanged,
 * or, when that option is absent, the local system time formatted as month-day-year and 24-hour
 * time.
 */
using System;
using System.Text;
using Zebra.Sdk.CommandLine;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;
using Range = Zebra.Sdk.Util.Internal.Range;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    internal class SetClockCommand : Command
    {
        /// <summary>
        /// The description lists the accepted formats, but Run does not check the value against
        /// them; it forwards whatever text was given.
        /// </summary>
        private static Option SET_OPTION = new Option("t", "time", "Time to set the clock to. Format \"MM-dd-yyyy HH:mm:ss\"|\"MM-dd-yyyy\"|\"HH:mm:ss\"")
               .AddArg("time", false);

        private static int CONNECTION_ARG_INDEX = 0;

        public SetClockCommand()
        {
            options.Add(SET_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        public override String CommandName { get { return "clock"; } }

        public override String Description { get { return "Set the Real-Time Clock."; } }

        public override void Run(ParsedArguments opts)
        {
            // Null when --time was not given. That case is handled by building a string from the
            // local clock.
            String dateTime = opts.GetOptionArgument(SET_OPTION);
            String dateString;

            if (dateTime == null)
            {
                // "HH" gives a 24-hour clock, so 1 March 1990 at 12:12:12 becomes "03-01-1990
                // 12:12:12". The ':' in the pattern is filled in with the current culture's time
                // separator.
                dateString = DateTime.Now.ToString("MM-dd-yyyy HH:mm:ss");
                VerbosePrint("Using local system time " + dateString + " since none specified by user.");
            }
            else
            {
                dateString = dateTime;
            }
            // The same string shape is sent whether it came from the user or from the local clock.
            PrinterUtil.SetClock(GetConnectionFromArgs(opts, opts.GetArg(CONNECTION_ARG_INDEX)), dateString);
            // Printed only after SetClock returns, so a failed call never reports a time as set.
            VerbosePrint("Set time to " + dateString);
        }

        protected override Range ExpectedArgRange
        {
            get
            {
                // The printer is the only positional argument; the time comes from the option.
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
            sb.Append("Set the printer's clock to the local time\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " 1.2.3.4\n");
            sb.Append("Set the printer's clock\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " 1.2.3.4 --" + SET_OPTION.LongName + " \"03-01-1990 12:12:12\"\n");
            sb.Append("Set only printer's date\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " 1.2.3.4 --" + SET_OPTION.LongName + " \"03-01-1990\"\n");
            sb.Append("Set the printer's time\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " 1.2.3.4 --" + SET_OPTION.LongName + " \"12:12:12\"\n");
            sb.Append("Set the printer's time via ZDesigner Driver using verbose mode\n");
            // This example combines the time, driver and verbose options on a single command line.
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " \"ZDesigner QLn320\" --" + SET_OPTION.LongName + " \"12:12:12\" --" + ZebraCommandConstants.DRIVER_OPTION.LongName + " --" + ZebraCommandConstants.VERBOSE_OPTION.LongName + "\n");
            sb.Append("Set the printer's time via Driverless USB\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" --" + SET_OPTION.LongName + " \"12:12:12\"\n");
            sb.Append("Set the printer's time via Bluetooth\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " BT:11:22:33:44:55:66 --" + SET_OPTION.LongName + " \"12:12:12\"");
            return sb.ToString();
        }
    }
}

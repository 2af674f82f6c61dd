/*
 * Sets a printer's real-time clock from the command line. Run takes the time text from the time
 * option, or formats the local clock when that option is absent. It hands that text, with a
 * connection string built from the first argument, to PrinterUtil.SetClock. The text is not parsed
 * here, so any format checks happen inside SetClock or on the printer.
 */
using System;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /// <summary>
    /// Writes a given date to a Zebra printer.
    /// TCP, USB, USB Driver, and Bluetooth are supported.
    /// </summary>
    internal class SetClockCommand : Command
    {
        /// <summary>
        /// The description lists three accepted shapes for help output, but Run passes the text
        /// through without enforcing them.
        /// </summary>
        private static Option SET_OPTION = new Option("t", "time", "Time to set the clock to. Format \"MM-dd-yyyy HH:mm:ss\"|\"MM-dd-yyyy\"|\"HH:mm:ss\"")
            .AddArg("time", false);

        /// <summary>
        /// Position of the printer connection among the positional arguments.
        /// </summary>
        private static int CONNECTION_ARG_INDEX = 0;

        public SetClockCommand() : base()
        {
            options.Add(SET_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        public override string CommandName
        {
            get { return "clock"; }
        }

        public override string Description
        {
            get { return "Set the Real-Time Clock."; }
        }

        public override void Run(ParsedArguments opts)
        {
            // Null when the time option was not given, which selects the local-clock default
            // below.
            String option = opts.GetOptionArgument(SET_OPTION);

            String timeToSetTo;
            if (option == null)
            {
                // In a custom format '-' is copied literally, while ':' is replaced by the current
                // culture's time separator. MM is the month and mm the minute, and HH is a 24-hour
                // hour, so 2:05:09 PM becomes 14:05:09.
                timeToSetTo = DateTime.Now.ToString("MM-dd-yyyy HH:mm:ss");
                VerbosePrint("Using local system time " + timeToSetTo + " since none specified by user.");
            }
            else
            {
                timeToSetTo = option;
            }

            // The connection string comes from the first argument plus any transport option; this
            // class opens no connection itself.
            PrinterUtil.SetClock(GetConnectionFromArgs(opts, opts.GetArg(CONNECTION_ARG_INDEX)), timeToSetTo);
            // Reached only when SetClock returns without throwing.
            VerbosePrint("Set time to " + timeToSetTo);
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
            builder.Append("Set the printer's clock to the local time\n");
            builder.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} 1.2.3.4\n");
            builder.Append("Set the printer's clock\n");
            builder.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} 1.2.3.4 --{SET_OPTION.LongName} \"03-01-1990 12:12:12\"\n");
            builder.Append("Set only printer's date\n");
            builder.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} 1.2.3.4 --{SET_OPTION.LongName} \"03-01-1990\"\n");
            builder.Append("Set the printer's time\n");
            builder.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} 1.2.3.4 --{SET_OPTION.LongName} \"12:12:12\"\n");
            builder.Append("Set the printer's time via ZDesigner Driver using verbose mode\n");
            builder.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} \"ZDesigner QLn320\" --{SET_OPTION.LongName} \"12:12:12\" --{ZebraCommandConstants.DRIVER_OPTION.LongName} --{ZebraCommandConstants.VERBOSE_OPTION.LongName}\n");
            builder.Append("Set the printer's time via Driverless USB\n");
            builder.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" --{SET_OPTION.LongName} \"12:12:12\"\n");
            builder.Append("Set the printer's time via Bluetooth\n");
            builder.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} BT:11:22:33:44:55:66 --{SET_OPTION.LongName} \"12:12:12\"");
            return builder.ToString();
        }
    }
}

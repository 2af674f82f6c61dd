/*
 * Implements the "profile" command, which saves a profile of one printer to a file. Run reads the
 * printer text and the output path from the two positional arguments. It turns the printer text
 * into a connection string with GetConnectionFromArgs, using the parsed options, and passes both
 * values to PrinterUtil.CreateProfile. The constructor registers the connection-type options and
 * the TCP/USB group on this command. The help and example text are built from the same constants,
 * so they match the registered option names.
 */
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer.Internal;
using Zebra.Sdk.Util.Internal;
using System;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /// <summary>
    /// Represents a create profile command that, when ran, creates a profile of a printer.
    /// </summary>
    internal class CreateProfileCommand : Command
    {
        /// <summary>
        /// Positions of the positional arguments: the printer comes first and the output file
        /// second, matching the two-argument range and the usage line.
        /// </summary>
        private static int CONNECTION_ARG_INDEX = 0;
        private static int OUTPUT_FILE_INDEX = 1;

        /// <summary>
        /// Makes the driver, USB, TCP and Bluetooth options and the TCP/USB group available to this
        /// command.
        /// </summary>
        public CreateProfileCommand()
        {
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);
            
            this.groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        /// <summary>
        /// Name that selects this command after the command prefix; it is also inserted into the
        /// usage line and into every example.
        /// </summary>
        public override String CommandName => "profile";

        public override void Run(ParsedArguments opts)
        {
            // Both arguments are read without checks here, because the command declares that it
            // expects exactly two.
            String printerArg = opts.GetArg(CONNECTION_ARG_INDEX);
            String profileFilePath = opts.GetArg(OUTPUT_FILE_INDEX);

            VerboseFormatPrint("Creating profile of {0}\n", printerArg);
            // The printer argument and the parsed options together give the connection string, so
            // one argument can name a network, driver, direct USB or Bluetooth printer, as the
            // examples show.
            Printer.PrinterUtil.CreateProfile(GetConnectionFromArgs(opts, printerArg), profileFilePath);
            // Printed only after CreateProfile returns, so if that call throws, the saved-file
            // message is never shown.
            VerboseFormatPrint("Saved profile to file {0}\n", profileFilePath);
        }

        /// <see cref="Zebra.Sdk.CommandLine.Commands.Internal.Command.ExpectedArgRange"/>
        protected override CommandRange ExpectedArgRange => ZebraCommandConstants.TWO_ARG_RANGE;

        public override String Description => "Creates a profile based on the printer.";

        public override String HelpMessage =>
            GetDefaultHelpWithCustomUsage(($"usage: {ZebraCommandConstants.CMD_PREFIX} {CommandName} <printer> <filePath> [<options>]\n"));

        /// <summary>
        /// Builds pairs of lines: a description, then a tab-indented sample command. Only the last
        /// line has no trailing newline.
        /// </summary>
        public override string GetExamples()
        {
            return new System.Text.StringBuilder()
                .Append("Create a profile and save it to a local file\n")
                .AppendFormat($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} 1.2.3.4 profile.zprofile\n")
                .Append("Create a profile and save it to a local file. Connect via port 6101 and use verbose mode\n")
                .AppendFormat($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} 1.2.3.4:6101 profile.zprofile --{ZebraCommandConstants.VERBOSE_OPTION.LongName}\n")
                .Append("Create a profile and save it to a local file via ZDesigner Driver\n")
                .AppendFormat($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} \"ZDesigner QLn320\" profile.zprofile --{ZebraCommandConstants.DRIVER_OPTION.LongName}\n")
                .Append("Create a profile and save it to a local file via Driverless USB\n")
                .AppendFormat($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" profile.zprofile\n")
                .Append("Create a profile and save it to a local file via Bluetooth\n")
                .AppendFormat($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} 11:22:33:44:55:66 profile.zprofile")
                .ToString();
        }
    }
}

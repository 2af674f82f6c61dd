/*
 * Writes a profile of a printer to a local file. Run reads the printer address and the output path
 * from the two positional arguments. It resolves the connection string with the inherited
 * GetConnectionFromArgs and the connection-type options, then calls PrinterUtil.CreateProfile.
 */
using System;
using System.Text;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal {
    internal class CreateProfileCommand : Command {
        /// <summary>
        /// Positions in the positional-argument list; ExpectedArgRange declares the two-argument
        /// range these indexes rely on.
        /// </summary>
        private static int CONNECTION_ARG_INDEX = 0;
        private static int OUTPUT_FILE_INDEX = 1;

        public CreateProfileCommand() {
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);
            // Adds the shared TCP/USB group over the connection-type options registered above.
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        public override string CommandName {
            get {
                return "profile";
            }
        }

        public override string Description {
            get {
                return "Creates a profile based on the printer.";
            }
        }

        public override void Run(ParsedArguments opts) {
            String connection = opts.GetArg(CONNECTION_ARG_INDEX);
            String filePath = opts.GetArg(OUTPUT_FILE_INDEX);
            VerboseFormatPrint("Creating profile of {0}\n", connection);
            // Only the resolved connection string reaches PrinterUtil; the raw address appears
            // solely in the verbose messages.
            PrinterUtil.CreateProfile(GetConnectionFromArgs(opts, connection), filePath);
            // Printed only once CreateProfile has returned, so a failed profile leaves just the
            // first verbose line.
            VerboseFormatPrint("Saved profile to file {0}\n", filePath);
        }

        protected override Range ExpectedArgRange {
            get {
                return ZebraCommandConstants.TWO_ARG_RANGE;
            }
        }

        public override String HelpMessage {
            get {
                return GetDefaultHelpWithCustomUsage(String.Format("usage: {0} {1} <printer> <filePath> [<options>]\n",
                    ZebraCommandConstants.CMD_PREFIX, CommandName));
            }
        }

        /// <summary>
        /// Examples cover an IP address, an IP address with port 6101, a driver printer name, a
        /// direct USB path and a Bluetooth address, each saving to profile.zprofile.
        /// </summary>
        public override String GetExamples() {
            StringBuilder builder = new StringBuilder();
            builder.Append("Create a profile and save it to a local file\n");
            builder.AppendFormat("\t{0} {1} 1.2.3.4 profile.zprofile\n", ZebraCommandConstants.CMD_PREFIX, CommandName);
            builder.Append("Create a profile and save it to a local file. Connect via port 6101 and use verbose mode\n");
            builder.AppendFormat("\t{0} {1} 1.2.3.4:6101 profile.zprofile --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, ZebraCommandConstants.VERBOSE_OPTION.LongName);
            builder.Append("Create a profile and save it to a local file via ZDesigner Driver\n");
            builder.AppendFormat("\t{0} {1} \"ZDesigner QLn320\" profile.zprofile --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, ZebraCommandConstants.DRIVER_OPTION.LongName);
            builder.Append("Create a profile and save it to a local file via Driverless USB\n");
            builder.AppendFormat("\t{0} {1} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" profile.zprofile\n", ZebraCommandConstants.CMD_PREFIX, CommandName);
            builder.Append("Create a profile and save it to a local file via Bluetooth\n");
            builder.AppendFormat("\t{0} {1} 11:22:33:44:55:66 profile.zprofile", ZebraCommandConstants.CMD_PREFIX, CommandName);
            return builder.ToString();
        }
    }
}

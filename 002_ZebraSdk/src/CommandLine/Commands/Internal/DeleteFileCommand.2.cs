/*
 * Deletes files on a printer; the second positional argument is a file name or a pattern such as
 * E:*.*, as the examples show. In verbose mode Run calls PrinterUtil.DeleteFileReportDeleted and
 * prints each name it returns. Otherwise it calls PrinterUtil.DeleteFile with the same connection
 * and file argument and prints nothing.
 */
using System;
using System.Text;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal {
    internal class DeleteFileCommand : Command {
        /// <summary>
        /// Positions of the printer address and the file name or pattern; ExpectedArgRange declares
        /// the two-argument range these rely on.
        /// </summary>
        private static int CONNECTION_ARG_INDEX = 0;
        private static int FILE_ARG_INDEX = 1;

        public DeleteFileCommand() {
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        public override string CommandName {
            get {
                return "delete";
            }
        }

        public override string Description {
            get {
                return "Deletes a file on the printer's file system.";
            }
        }

        public override void Run(ParsedArguments opts) {
            // isVerbose chooses which PrinterUtil call is made, not only how much is printed.
            if (isVerbose) {
                String[] deletedFiles = PrinterUtil.DeleteFileReportDeleted(GetConnectionFromArgs(opts, opts.GetArg(CONNECTION_ARG_INDEX)), opts.GetArg(FILE_ARG_INDEX));
                // Null and an empty array are both reported as nothing deleted.
                if (deletedFiles == null || deletedFiles.Length == 0) {
                    VerbosePrint("No files deleted");
                } else {
                    // Exactly one name gets the singular wording; for example three names log
                    // "Deleted 3 files:" and then each name on its own tab-indented line.
                    if (deletedFiles.Length == 1) {
                        VerbosePrint("Deleted 1 file:");
                    } else {
                        VerbosePrint("Deleted " + deletedFiles.Length + " files:");
                    }
                    foreach (String deletedFile in deletedFiles) {
                        VerbosePrint("\t" + deletedFile);
                    }
                }   
            } else {
                // Non-verbose path: the same connection and file argument go to the plain delete
                // call, and no result is read.
                PrinterUtil.DeleteFile(GetConnectionFromArgs(opts, opts.GetArg(CONNECTION_ARG_INDEX)), opts.GetArg(FILE_ARG_INDEX));
            }
        }

        protected override Range ExpectedArgRange {
            get {
                return ZebraCommandConstants.TWO_ARG_RANGE;
            }
        }

        public override String HelpMessage {
            get {
                return GetDefaultHelpWithCustomUsage(String.Format("usage: {0} {1} <printer> <fileToDelete> [<options>]\n",
                    ZebraCommandConstants.CMD_PREFIX, CommandName));
            }
        }

        /// <summary>
        /// Examples cover a driver printer, wildcard patterns on an IP printer, a direct USB path
        /// and a Bluetooth address; the last line has no trailing newline.
        /// </summary>
        public override String GetExamples() {
            StringBuilder builder = new StringBuilder();
            builder.Append("Delete a file on a ZDesigner Driver printer\n");
            builder.AppendFormat("\t{0} {1} \"ZDesigner QLn320\" FILE.TXT --{2}\n",
                ZebraCommandConstants.CMD_PREFIX, CommandName, ZebraCommandConstants.DRIVER_OPTION.LongName);
            builder.Append("Delete all files on the E drive\n");
            builder.AppendFormat("\t{0} {1} 1.2.3.4 E:*.*\n", ZebraCommandConstants.CMD_PREFIX, CommandName);
            builder.Append("Delete all ZPL files on the printer\n");
            builder.AppendFormat("\t{0} {1} 1.2.3.4 \"*.ZPL\"\n", ZebraCommandConstants.CMD_PREFIX, CommandName);
            builder.Append("Delete all ZPL files on a Driverless USB printer\n");
            builder.AppendFormat("\t{0} {1} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" \"*.ZPL\"\n",
                ZebraCommandConstants.CMD_PREFIX, CommandName);
            builder.Append("Delete all ZPL files on a Bluetooth printer\n");
            builder.AppendFormat("\t{0} {1} 11:22:33:44:55:66 \"*.ZPL\"", ZebraCommandConstants.CMD_PREFIX, CommandName);
            return builder.ToString();
        }
    }
}

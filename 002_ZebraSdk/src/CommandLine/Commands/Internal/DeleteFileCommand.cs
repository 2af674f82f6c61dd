/*
 * Implements the "delete" command, which removes one file or every file matching a pattern from a
 * printer's file system. Run takes the printer from the first positional argument and the file
 * spec from the second. In verbose mode it calls the PrinterUtil variant that returns the deleted
 * names, then prints a count and one line per file. Otherwise it calls the plain DeleteFile and
 * prints nothing. Both paths resolve the connection string the same way.
 */
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer.Internal;
using Zebra.Sdk.Util.Internal;
using System;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /// <summary>
    /// Represents a delete file command that, when ran, deletes a file from a printer.
    /// </summary>
    internal class DeleteFileCommand : Command
    {
        /// <summary>
        /// The printer is the first positional argument and the file name or pattern (such as E:*.*
        /// or *.ZPL) is the second.
        /// </summary>
        private static int CONNECTION_ARG_INDEX = 0;
        private static int FILE_ARG_INDEX = 1;

        public DeleteFileCommand()
        {
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);
            
            this.groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        public override String CommandName => "delete";

        public override void Run(ParsedArguments opts)
        {
            // Verbose mode chooses the call that reports results; the non-verbose path never
            // learns which files were removed.
            if (isVerbose)
            {
                String[] deleted = Printer.PrinterUtil.DeleteFileReportDeleted(GetConnectionFromArgs(opts, opts.GetArg(CONNECTION_ARG_INDEX)), opts.GetArg(FILE_ARG_INDEX));
                // A null result is handled like an empty array: both print "No files deleted" and
                // return before the loop, which would throw on null. Example: three names returned
                // print "Deleted 3 files:", then three indented lines; exactly one name prints the
                // singular "Deleted 1 file:".
                if (deleted == null || deleted.Length == 0)
                {
                    VerbosePrint("No files deleted");
                    return;
                }
                else if (deleted.Length == 1)
                    VerbosePrint("Deleted 1 file:");
                else
                    VerbosePrint("Deleted " + deleted.Length + " files:");
                
                // Each returned name is printed on its own tab-indented line under the count
                // header.
                foreach(String fileDeleted in deleted)
                {
                    VerbosePrint("\t" + fileDeleted);
                }
                
            }
            else
            {
                // Uses the same connection and file arguments as the verbose path, but does not
                // report what was deleted.
                Printer.PrinterUtil.DeleteFile(GetConnectionFromArgs(opts, opts.GetArg(CONNECTION_ARG_INDEX)), opts.GetArg(FILE_ARG_INDEX));
            }
        }

        /// <see cref="Zebra.Sdk.CommandLine.Commands.Internal.Command.ExpectedArgRange"/>
        protected override CommandRange ExpectedArgRange => ZebraCommandConstants.TWO_ARG_RANGE;

        public override String Description => "Deletes a file on the printer's file system.";

        /// <summary>
        /// Usage line: the printer and the file to delete are both required.
        /// </summary>
        public override String HelpMessage =>
            GetDefaultHelpWithCustomUsage(($"usage: {ZebraCommandConstants.CMD_PREFIX} {CommandName} <printer> <fileToDelete> [<options>]\n"));

        public override string GetExamples()
        {
            return new System.Text.StringBuilder()
                .Append("Delete a file on a ZDesigner Driver printer\n")
                .AppendFormat($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} \"ZDesigner QLn320\" FILE.TXT --{ZebraCommandConstants.DRIVER_OPTION.LongName}\n")
                .Append("Delete all files on the E drive\n")
                .AppendFormat($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} 1.2.3.4 E:*.*\n")
                .Append("Delete all ZPL files on the printer\n")
                .AppendFormat($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} 1.2.3.4 \"*.ZPL\"\n")
                .Append("Delete all ZPL files on a Driverless USB printer\n")
                .AppendFormat($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" \"*.ZPL\"\n")
                .Append("Delete all ZPL files on a Bluetooth printer\n")
                .AppendFormat($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} 11:22:33:44:55:66 \"*.ZPL\"")
                .ToString();
        }
    }
}

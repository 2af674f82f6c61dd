/*
 * Loads a backup file onto a printer from the command line. Run takes the printer connection and
 * the backup file path as its two positional arguments, resolves the connection through the
 * options, and passes the path and the verbose flag to PrinterUtil.LoadBackup, with verbose
 * messages before and after.
 */
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;
using static Zebra.Sdk.CommandLine.Internal.ZebraCommandConstants;
using System.Text;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    internal class LoadBackupCommand : Command
    {
        /// <summary>
        /// Positional order is fixed: the connection first, then the backup file.
        /// </summary>
        private static readonly int CONNECTION_ARG_INDEX = 0;

        private static readonly int BACKUP_FILE_INDEX = 1;

        public LoadBackupCommand()
        {
            options.Add(TCP_OPTION);
            options.Add(DRIVER_OPTION);
            options.Add(USB_OPTION);
            options.Add(BLUETOOTH_OPTION);
            groups.Add(TCP_USB_GROUP);
        }
        public override string CommandName
        {
            get { return "loadbackup"; }
        }
        public override string Description
        {
            get { return "Loads backup onto printer. Will delete existing printer files."; }
        }
        public override void Run(ParsedArguments opts)
        {
            // The path is passed on as given; the file is read inside PrinterUtil.LoadBackup, not
            // here.
            string backupFile = opts.GetArg(BACKUP_FILE_INDEX);
            VerbosePrint("Reading backup file " + backupFile);
            string connectionString = opts.GetArg(CONNECTION_ARG_INDEX);
            VerbosePrint("Loading backup onto printer at " + connectionString);
            // The verbose flag is passed along, so the loading step decides for itself what
            // progress to print.
            PrinterUtil.LoadBackup(GetConnectionFromArgs(opts, connectionString), backupFile, isVerbose);
            // Printed only after LoadBackup returns; an exception from the load skips this
            // message.
            VerbosePrint("Finished loading backup");
        }
        /// <summary>
        /// Exactly two positional arguments, the printer and the backup file.
        /// </summary>
        protected override CommandRange ExpectedArgRange
        {
            get { return TWO_ARG_RANGE; }
        }
        public override string HelpMessage
        {
            get
            {
                return GetDefaultHelpWithCustomUsage($"usage: {CMD_PREFIX} {CommandName} " +
                    "<printer> <backupFile> [<options>]\n");
            }
        }
        /// <summary>
        /// The examples cover the TCP, driver, driverless USB and Bluetooth connection styles the
        /// constructor registers.
        /// </summary>
        public override string GetExamples()
        {
            StringBuilder examplesBuilder = new StringBuilder();
            examplesBuilder.Append("Load backup on printer\n");
            examplesBuilder.Append($"\t{CMD_PREFIX} {CommandName} 1.2.3.4 " +
                "profile.zprofile\n");
            examplesBuilder.Append("Load backup on printer via port 6101 using verbose mode\n");
            examplesBuilder.Append($"\t{CMD_PREFIX} {CommandName} 1.2.3.4:6101 " +
                $"profile.zprofile --{VERBOSE_OPTION.LongName}\n");
            examplesBuilder.Append($"Load backup on printer via ZDesigner Driver\n");
            examplesBuilder.Append($"\t{CMD_PREFIX} {CommandName} \"ZDesigner QLn320\" " +
                $"profile.zprofile --{DRIVER_OPTION.LongName}\n");
            examplesBuilder.Append($"Load backup on printer via Driverless USB\n");
            examplesBuilder.Append($"\t{CMD_PREFIX} {CommandName} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" profile.zprofile\n");
            examplesBuilder.Append($"Load backup on printer via Bluetooth using verbose mode\n");
            examplesBuilder.Append($"\t{CMD_PREFIX} {CommandName} BT:11:22:33:44:55:66 profile.zprofile --{VERBOSE_OPTION.LongName}");

            return examplesBuilder.ToString();
        }
    }
}

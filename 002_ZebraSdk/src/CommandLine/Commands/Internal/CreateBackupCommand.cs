/*
 * Creates a backup of a printer and saves it to a local file. The printer and the file path are
 * the two positional arguments, in that order. The connection is built from the first argument and
 * the parsed connection-type options by GetConnectionFromArgs, and PrinterUtil.CreateBackup does
 * the work.
 */
using System.Text;
using Zebra.Sdk.Comm;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Printer.Discovery;
using Zebra.Sdk.Util.Internal;


namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /// <summary>
    /// Command that creates a backup file of the printer.
    /// </summary>
    class CreateBackupCommand : Command
    {

        /// <summary>
        /// Positional order: the printer comes first, then the backup file path, matching the usage
        /// line.
        /// </summary>
        private const int CONNECTION_ARG_INDEX = 0;
        private const int BACKUP_FILE_INDEX = 1;

        public CreateBackupCommand()
        {
            // The connection-type options are registered here so that GetConnectionFromArgs can
            // read them from the parsed arguments.
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        public override string CommandName => "backup";

        public override string Description => "Creates a backup of the printer and stores it to the local file.";

        public override void Run(ParsedArguments opts)
        {
            string connectionName = opts.GetArg(CONNECTION_ARG_INDEX);
            string saveLocation = opts.GetArg(BACKUP_FILE_INDEX);

            VerboseFormatPrint("Creating backup of {0}\n", connectionName);
            // The new connection goes directly to CreateBackup, which writes to saveLocation. The
            // following "Saved" message prints only if that call returns without throwing.
            PrinterUtil.CreateBackup(GetConnectionFromArgs(opts, connectionName), saveLocation);
            VerboseFormatPrint("Saved to file {0}\n", saveLocation);
        }

        protected override CommandRange ExpectedArgRange => ZebraCommandConstants.TWO_ARG_RANGE;

        /// <summary>
        /// Displays the help message as well a the examples
        /// </summary>
        /// <see cref="Zebra.Sdk.CommandLine.Command.HelpMessage"/>
        public override string HelpMessage
        {
            get
            {
                // Only the usage line is custom; it is handed to GetDefaultHelpWithCustomUsage.
                string out_ = $"usage: {ZebraCommandConstants.CMD_PREFIX} {CommandName} <printer> <filePath> [<options>]\n";

                return GetDefaultHelpWithCustomUsage(out_);
            }
        }
        public override string GetExamples()
        {
            // Option names come from ZebraCommandConstants, so renaming an option keeps these
            // examples in step.
            StringBuilder sb = new StringBuilder();
            sb.Append("Create backup of a printer and save to a local file\n");
            sb.AppendFormat($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} 1.2.3.4 profile.zprofile\n");
            sb.Append("Create a backup and save it to a local file. Connect via port 6101 and use verbose mode\n");
            sb.AppendFormat($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} 1.2.3.4:6101 profile.zprofile --{ZebraCommandConstants.VERBOSE_OPTION.LongName}\n");
            sb.Append("Create a backup and save it to a local file via ZDesigner Driver\n");
            sb.AppendFormat($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} \"ZDesigner QLn320\" profile.zprofile --{ZebraCommandConstants.DRIVER_OPTION.LongName}\n");
            sb.Append("Create a backup and save it to a local file via Driverless USB\n");
            sb.AppendFormat($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" profile.zprofile\n");
            sb.Append("Create a backup and save it to a local file via Bluetooth\n");
            sb.AppendFormat($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} 11:22:33:44:55:66 profile.zprofile");
            return sb.ToString();
        }
    }
}

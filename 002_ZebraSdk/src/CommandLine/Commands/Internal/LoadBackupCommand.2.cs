using System;
using System.Text;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Util.Internal;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /// <summary>
    /// Restores a backup file onto a printer; as the description warns, loading it deletes files
    /// already on the printer.
    /// </summary>
    internal class LoadBackupCommand : Command
    {
        /// <summary>
        /// Index of the connection Argument
        /// </summary>
        private static readonly int CONNECTION_ARG_INDEX = 0;
        /// <summary>
        /// Index of the Backup File
        /// </summary>
        private static readonly int BACKUP_FILE_INDEX = 1;

        /// <summary>
        /// Constructor
        /// </summary>
        public LoadBackupCommand()
        {
            // Add TCP option
            options.Add(ZebraCommandConstants.TCP_OPTION);

            // Add Driver Option
            options.Add(ZebraCommandConstants.DRIVER_OPTION);

            // Add Usb option
            options.Add(ZebraCommandConstants.USB_OPTION);

            // Add Bluetooth option
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);

            // Add TCP USB option group
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        /// <summary>
        /// <see cref="Zebra.Sdk.CommandLine.Internal.Command.CommandName"/>
        /// </summary>
        public override string CommandName
        {
            get
            {
                return "loadbackup";
            }
        }

        /// <summary>
        /// <see cref="Zebra.Sdk.CommandLine.Internal.Command.Description"/>
        /// </summary>
        public override string Description
        {
            get
            {
                return "Loads backup onto printer. Will delete existing printer files.";
            }
        }

        /// <summary>
        /// <see cref="Zebra.Sdk.CommandLine.Internal.Command.Run"/>.
        /// </summary>
        public override void Run(ParsedArguments opts)
        {
            // Read from printer profile file
            string file = opts.GetArg(BACKUP_FILE_INDEX);
            VerbosePrint("Reading backup file " + file);
            // Argument order is connection first, then the backup file, as the usage line lists
            // them.
            string connectionString = opts.GetArg(CONNECTION_ARG_INDEX);
            VerbosePrint("Loading backup onto printer at " + connectionString);
            // The verbose flag is passed down so the loader can report its own progress alongside
            // the messages printed here.
            PrinterUtil.LoadBackup(GetConnectionFromArgs(opts, connectionString), file, this.isVerbose);
            VerbosePrint("Finished loading backup");
        }

        /// <summary>
        /// <see cref="Zebra.Sdk.Command.Line.Commands.Internal.Command.ExpectedArgRange"/>
        /// </summary>
        protected override Range ExpectedArgRange
        {
            get
            {
                // Both the connection and the backup file are required, so exactly two arguments
                // are expected.
                return ZebraCommandConstants.TWO_ARG_RANGE;
            }
        }

        /// <summary>
        /// <see cref="Zebra.Sdk.Command.Line.Commands.Internal.Command.HelpMessage"/>
        /// </summary>
        public override string HelpMessage
        {
            get
            {
                // The usage text names the leading printer argument that Run reads at index 0 and
                // that every example supplies.
                return GetDefaultHelpWithCustomUsage("usage: " + ZebraCommandConstants.CMD_PREFIX + " " + CommandName +
                    " <printer> <backupFile> [<options>]\n");
            }
        }

        /// <summary>
        /// <see cref="Zebra.Sdk.Command.Line.Commands.Internal.Command.GetExamples"/>
        /// </summary>
        public override string GetExamples()
        {
            StringBuilder examples = new StringBuilder();
            examples.Append("Load backup on printer\n");
            examples.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " 1.2.3.4 profile.zprofile\n");
            examples.Append("Load backup on printer via port 6101 using verbose mode\n");
            examples.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " 1.2.3.4:6101 profile.zprofile --"
                            + ZebraCommandConstants.VERBOSE_OPTION.LongName + "\n");
            examples.Append("Load backup on printer via ZDesigner Driver\n");
            examples.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " \"ZDesigner QLn320\" profile.zprofile --"
                            + ZebraCommandConstants.DRIVER_OPTION.LongName + "\n");
            examples.Append("Load backup on printer via Driverless USB\n");
            examples.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" profile.zprofile\n");
            examples.Append("Load backup on printer via Bluetooth using verbose mode\n");
            examples.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " BT:11:22:33:44:55:66 profile.zprofile --"
                            + ZebraCommandConstants.VERBOSE_OPTION.LongName);
            return examples.ToString();
        }
    }
}

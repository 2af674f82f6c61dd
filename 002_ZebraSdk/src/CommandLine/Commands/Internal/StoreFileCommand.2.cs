/*
 * Implements the "store" command, which copies a local file onto a printer through
 * PrinterUtil.StoreFile. Run first checks that the second positional argument names an existing
 * local file. Only then does it resolve the printer connection from the first argument and read
 * the optional remote name. The remote name is null when --name is absent, and StoreFile is left
 * to pick the name in that case.
 */
using System;
using System.IO;
using System.Text;
using Zebra.Sdk.CommandLine;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;
using Range = Zebra.Sdk.Util.Internal.Range;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    internal class StoreFileCommand : Command
    {
        private readonly static int CONNECTION_ARG_INDEX = 0;
        private readonly static int FILE_ARG_INDEX = 1;

        /// <summary>
        /// The option takes one value, "fileName", which is forwarded to StoreFile as the name the
        /// file gets on the printer.
        /// </summary>
        private static Option REMOTE_NAME_OPTION = new Option("n", "name", "Store file with name. Will use truncated version of local file otherwise.")
            .AddArg("fileName", true);

        public StoreFileCommand()
        {
            options.Add(REMOTE_NAME_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        public override String CommandName { get { return "store"; } }

        public override String Description { get { return "Stores a local file onto a printer."; } }

        /// <summary>
        /// Extra help text that describes the default naming, which happens inside StoreFile rather
        /// than in this class.
        /// </summary>
        public override String DescriptionSupplement
        {
            get
            {
                return "If the rename option is not specified, the file name will be the first 16 letters of the local file's name, the first 3 letters of the extension, and stored on the E drive on ZPL printers.";
            }
        }

        public override void Run(ParsedArguments opts)
        {
            String filePath = opts.GetArg(FILE_ARG_INDEX);

            // The existence check comes before any connection string is built or StoreFile is
            // called, so a bad path fails locally. A directory path also fails, because
            // FileInfo.Exists is false for directories.
            FileInfo localFile = new FileInfo(filePath);
            if (!localFile.Exists)
            {
                throw new ArgumentException("File does not exist.");
            }

            String connectionString = GetConnectionFromArgs(opts, opts.GetArg(CONNECTION_ARG_INDEX));
            // For example, "--name E:REMOTE.ZPL" gives "E:REMOTE.ZPL". Without the option this is
            // null, and StoreFile then derives the name from the local file.
            String remoteName = opts.GetOptionArgument(REMOTE_NAME_OPTION);
            VerbosePrint("Storing file");
            // The local path is passed rather than a stream, so StoreFile reads the file itself.
            PrinterUtil.StoreFile(connectionString, filePath, remoteName);
        }

        protected override Range ExpectedArgRange
        {
            get
            {
                // The printer and the local file path are both required positional arguments.
                return ZebraCommandConstants.TWO_ARG_RANGE;
            }
        }

        public override String HelpMessage
        {
            get
            {
                return GetDefaultHelpWithCustomUsage("usage: " + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " <printer> <filePath> [<options>]\n");
            }
        }

        public override String GetExamples()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Store local file onto printer\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " 1.2.3.4 /path/to/local.zpl\n");
            sb.Append("Store a local file onto a printer via ZDesigner Driver and rename\n");
            // This example shows the remote name written as a drive-prefixed name, in the form the
            // supplement text describes.
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " \"ZDesigner QLn320\" /path/to/local.zpl --" + REMOTE_NAME_OPTION.LongName + " E:REMOTE.ZPL --" + ZebraCommandConstants.DRIVER_OPTION.LongName + "\n");
            sb.Append("Store a local file onto a printer using port 9100\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " 1.2.3.4 /path/to/local.zpl --" + ZebraCommandConstants.TCP_OPTION.LongName + "\n");
            sb.Append("Store a local file onto a printer via Driverless USB\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" /path/to/local.zpl\n");
            sb.Append("Store a local file onto a printer via Bluetooth\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " BT:11:22:33:44:55:66 /path/to/local.zpl");
            return sb.ToString();
        }
    }
}

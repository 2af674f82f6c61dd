/*
 * Copies a local file onto a printer from the command line. Run first checks that the second
 * argument names an existing local file. It then builds the connection string from the first
 * argument and passes the path and the optional remote name to PrinterUtil.StoreFile, which does
 * the transfer. When the name option is absent the name passed is null, and choosing the remote
 * name is left to StoreFile.
 */
using System;
using System.IO;
using Zebra.Sdk.Comm;
using Zebra.Sdk.CommandLine;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /// <summary>
    /// Stores a local file onto a printer.
    /// TCP, USB, USB Driver, and Bluetooth are supported.
    /// </summary>
    internal class StoreFileCommand : Command
    {
        /// <summary>
        /// Positions among the positional arguments: 0 is the printer connection and 1 is the local
        /// file path.
        /// </summary>
        private static readonly int CONNECTION_ARG_INDEX = 0;

        private static readonly int FILE_ARG_INDEX = 1;

        /// <summary>
        /// The argument is the full remote name, written in the examples with a drive prefix such
        /// as E:REMOTE.ZPL.
        /// </summary>
        private static Option REMOTE_NAME_OPTION = new Option("n", "name", "Store file with name. Will use truncated version of local file otherwise.")
            .AddArg("fileName", true);

        public StoreFileCommand() : base()
        {
            options.Add(REMOTE_NAME_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        public override string CommandName
        {
            get { return "store"; }
        }

        public override string Description
        {
            get { return "Stores a local file onto a printer."; }
        }

        public override string DescriptionSupplement
        {
            get { return "If the rename option is not specified, the file name will be the first 16 letters of the local file's name, the first 3 letters of the extension, and stored on the E drive on ZPL printers."; }
        }

        public override void Run(ParsedArguments opts)
        {
            String path = opts.GetArg(FILE_ARG_INDEX);

            // Checked first, so a missing file fails before any connection string is built. A
            // directory path also fails here because FileInfo.Exists is false for directories.
            if (!new FileInfo(path).Exists)
            {
                throw new ArgumentException("File does not exist.");
            }

            // Combines the printer argument with the transport options into the connection string
            // handed to StoreFile.
            String connection = GetConnectionFromArgs(opts, opts.GetArg(CONNECTION_ARG_INDEX));
            // Null when the name option is not given.
            String name = opts.GetOptionArgument(REMOTE_NAME_OPTION);
            VerbosePrint("Storing file");
            PrinterUtil.StoreFile(connection, path, name);
        }

        protected override CommandRange ExpectedArgRange
        {
            get { return ZebraCommandConstants.TWO_ARG_RANGE; }
        }

        public override string HelpMessage
        {
            get { return GetDefaultHelpWithCustomUsage($"usage: {ZebraCommandConstants.CMD_PREFIX} {CommandName} <printer> <filePath> [<options>]\n"); }
        }

        public override string GetExamples()
        {
            var builder = new System.Text.StringBuilder();
            builder.Append("Store local file onto printer\n");
            builder.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} 1.2.3.4 /path/to/local.zpl\n");
            builder.Append("Store a local file onto a printer via ZDesigner Driver and rename\n");
            builder.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} \"ZDesigner QLn320\" /path/to/local.zpl --{REMOTE_NAME_OPTION.LongName} E:REMOTE.ZPL --{ZebraCommandConstants.DRIVER_OPTION.LongName}\n");
            builder.Append("Store a local file onto a printer using port 9100\n");
            builder.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} 1.2.3.4 /path/to/local.zpl --{ZebraCommandConstants.TCP_OPTION.LongName}\n");
            builder.Append("Store a local file onto a printer via Driverless USB\n");
            builder.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" /path/to/local.zpl\n");
            builder.Append("Store a local file onto a printer via Bluetooth\n");
            builder.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} BT:11:22:33:44:55:66 /path/to/local.zpl");
            return builder.ToString();
        }
    }
}

/*
 * Implements the "send" command, which pushes data to a printer through PrinterUtil.SendContents.
 * The first positional argument is the printer and goes through the base-class
 * GetConnectionFromArgs along with the transport options. Run picks one data source: the contents
 * of a file when the second argument names an existing file, the argument text itself when it does
 * not, or standard input when there is no second argument. The encoding name comes from the -e
 * option or falls back to utf-8, and is passed along unchanged with whichever source was chosen.
 */
using System;
using System.IO;
using System.Text;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;
using Range = Zebra.Sdk.Util.Internal.Range;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    internal class SendDataCommand : Command
    {
        /// <summary>
        /// The option takes one value named "type". GetEncoding passes that value through as an
        /// encoding name string, not as an Encoding object.
        /// </summary>
        private static Option ENCODING_OPTION = new Option("e", "encoding", "Sets the transfer encoding, defaults to UTF-8.")
                .AddArg("type", true);

        /// <summary>
        /// ExpectedArgRange returns this, declaring one or two positional arguments. The
        /// one-argument form is what leads Run into its standard-input branch.
        /// </summary>
        private static Range ARG_RANGE = new Range(1, 2);
        private static string DEFAULT_ENCODING = "utf-8";
        private static int CONNECTION_ARG_INDEX = 0;
        private static int DATA_ARG_INDEX = 1;

        /// <summary>
        /// Registers the encoding option and the four transport options, then adds the shared
        /// TCP/USB group.
        /// </summary>
        public SendDataCommand()
        {
            options.Add(ENCODING_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        public override String CommandName { get { return "send"; } }

        public override String Description { get { return "Sends data to the raw port on the printer."; } }

        public override void Run(ParsedArguments opts)
        {
            // With only a printer argument this is null, and Run then reads standard input
            // instead.
            String data = opts.GetArg(DATA_ARG_INDEX);
            String connection = opts.GetArg(CONNECTION_ARG_INDEX);

            if (data != null)
            {
                // The text counts as a path only when a file exists there. For example, "hello" is
                // sent as text unless a file named "hello" exists in the working directory, in
                // which case that file's bytes are sent instead.
                FileInfo dataFile = new FileInfo(data);
                if (dataFile.Exists)
                {
                    VerbosePrint("Sending data from file " + data);
                    // The file is opened read-only and handed to SendContents as a stream,
                    // together with the encoding name.
                    PrinterUtil.SendContents(GetConnectionFromArgs(opts, connection), new FileStream(data, FileMode.Open, FileAccess.Read), GetEncoding(opts));
                }
                else
                {
                    VerbosePrint("File not found, sending raw data");
                    // The argument text itself is sent, using the same connection and encoding
                    // rules as the file branch.
                    PrinterUtil.SendContents(GetConnectionFromArgs(opts, connection), data, GetEncoding(opts));
                }
            }
            else
            {
                VerbosePrint("Reading from system in");
                // Standard input is passed as a stream, so piped data goes to the printer just as
                // a file's contents would.
                PrinterUtil.SendContents(GetConnectionFromArgs(opts, connection), Console.OpenStandardInput(), GetEncoding(opts));
            }
        }

        /// <summary>
        /// For example, "-e ASCII" yields "ASCII"; with no -e the result is "utf-8".
        /// </summary>
        private String GetEncoding(ParsedArguments opts)
        {
            return opts.ContainsOption(ENCODING_OPTION) ? opts.GetOptionArgument(ENCODING_OPTION) : DEFAULT_ENCODING;
        }

        protected override Range ExpectedArgRange
        {
            get
            {
                return ARG_RANGE;
            }
        }

        public override String HelpMessage
        {
            get
            {
                // Only the usage line is custom. The rest of the help text comes from the base
                // class.
                return GetDefaultHelpWithCustomUsage("usage: " + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " <printer> <data/file> [<options>]\n");
            }
        }

        public override String GetExamples()
        {
            // Each example is a description line followed by a tab-indented command line. Only the
            // last line has no trailing newline.
            StringBuilder sb = new StringBuilder();
            sb.Append("Send a ~WC to a printer\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " 1.2.3.4 ~WC\n");
            sb.Append("Send data to a printer from a file as ASCII.\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " 1.2.3.4 /path/to/my/file.txt -e ASCII\n");
            sb.Append("Send data to a printer via ZDesigner Driver\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " \"ZDesigner QLn320\" /path/to/my/file.txt --" + ZebraCommandConstants.DRIVER_OPTION.LongName + "\n");
            sb.Append("Send data to a printer via port 9100 using verbose mode\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " 1.2.3.4 /path/to/my/file.txt --" + ZebraCommandConstants.TCP_OPTION.LongName + " --" + ZebraCommandConstants.VERBOSE_OPTION.LongName + "\n");
            sb.Append("Send data to a printer via Driverless USB\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" /path/to/my/file.txt\n");
            sb.Append("Send data to a printer via Bluetooth\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " BT:11:22:33:44:55:66 /path/to/my/file.txt");
            return sb.ToString();
        }
    }
}

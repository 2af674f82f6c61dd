/*
 * Fetches one file from a printer and sends its bytes either to a local file or to the console.
 * Run chooses the output stream first: a FileStream when the save option is given, otherwise a
 * MemoryStream. It then retrieves the file over FTP when a password option is present, or through
 * the SDK's regular retrieval otherwise, and writes the bytes to that stream. The finally block
 * completes the output in both cases, disposing the file or decoding the buffered bytes as UTF-8
 * and writing them to the console.
 */
using System;
using System.IO;
using System.Text;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;
using static Zebra.Sdk.CommandLine.Internal.ZebraCommandConstants;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    internal class GetObjectCommand : Command
    {
        /// <summary>
        /// The argument given with this option is the local path that Run opens with
        /// FileMode.Create, replacing any existing file there.
        /// </summary>
        private static Option SAVE_OPTION = new Option("s", "save", "Save to local file")
           .AddArg("filePath", true);
        /// <summary>
        /// Presence of this option alone switches Run to the FTP path; its argument is passed as
        /// the FTP password.
        /// </summary>
        private static Option FTP_PASSWORD = new Option("p", "password", "FTP Password (if specified will " +
           "only attempt FTP retrieval)").AddArg("password", true);
        /// <summary>
        /// Positional order: the printer connection first, then the file path on the printer, such
        /// as E:FILE.ZPL.
        /// </summary>
        private static int CONNECTION_ARG_INDEX = 0;
        private static int FILE_PATH_INDEX = 1;

        public GetObjectCommand()
        {
            options.Add(SAVE_OPTION);
            options.Add(FTP_PASSWORD);
            options.Add(DRIVER_OPTION);
            options.Add(USB_OPTION);
            options.Add(TCP_OPTION);
            options.Add(BLUETOOTH_OPTION);
            groups.Add(TCP_USB_GROUP);
        }
        public override string CommandName
        {
            get { return "get"; }
        }
        public override string Description
        {
            get { return "Retrieves files from the printer."; }
        }
        public override void Run(ParsedArguments opts)
        {
            Stream output = null;
            try
            {
                // Read before checking for the option; it is used only when ContainsOption
                // confirms the save option was given.
                string outputFile = opts.GetOptionArgument(SAVE_OPTION);

                if (opts.ContainsOption(SAVE_OPTION))
                {
                    VerboseFormatPrint("Output going to file {0}\n", outputFile);
                    output = new FileStream(outputFile, FileMode.Create);
                }
                else
                {
                    VerbosePrint("Output going to system out");
                    // Buffering into memory lets the finally block print the bytes to the console
                    // in one piece after retrieval.
                    output = new MemoryStream();
                }
                // The raw argument is kept for the messages, while GetConnectionFromArgs turns it
                // into the connection the utilities use.
                string connectionString = opts.GetArg(CONNECTION_ARG_INDEX);
                if (opts.ContainsOption(FTP_PASSWORD))
                {
                    VerboseFormatPrint("Preparing to fetch file {0} on printer at {1} via FTP\n",
                           opts.GetArg(FILE_PATH_INDEX), connectionString);
                    // The whole file comes back as one byte array, which is written in full and
                    // then Run returns, skipping the non-FTP path.
                    byte[] byteArray = PrinterUtil.GetObjectFromPrinterViaFtp(GetConnectionFromArgs(opts, connectionString),
                           opts.GetArg(FILE_PATH_INDEX), opts.GetOptionArgument(FTP_PASSWORD));
                    output.Write(byteArray, 0, byteArray.Length);
                    return;
                }
                VerboseFormatPrint("Preparing to fetch file {0} on printer at {1}\n",
                       opts.GetArg(FILE_PATH_INDEX), connectionString);
                // Same shape as the FTP branch: a complete byte array written to the chosen
                // stream.
                var result = PrinterUtil.GetObjectFromPrinter(GetConnectionFromArgs(opts, connectionString),
                       opts.GetArg(FILE_PATH_INDEX));
                output.Write(result, 0, result.Length);
                return;
            }
            finally
            {
                // Runs even when retrieval throws, so a memory buffer is printed, possibly empty,
                // before the exception leaves Run.
                if (output is FileStream)
                {
                    output.Dispose();
                }
                else if (output is MemoryStream)
                {
                    // Rewinds the buffer, since the writes left the position at the end and a read
                    // from there would return nothing.
                    output.Position = 0;
                    using (var reader = new BinaryReader(output))
                    {
                        // Output is cast to int, which holds for any buffer a MemoryStream can
                        // contain.
                        var bytes = reader.ReadBytes((int)output.Length);
                        // Bytes are decoded as UTF-8 before printing, so binary file contents do
                        // not come out byte for byte.
                        Console.Write(Encoding.UTF8.GetString(bytes));
                    }
                }
            }
        }
        /// <summary>
        /// Two positional arguments: the printer and the file on the printer.
        /// </summary>
        protected override CommandRange ExpectedArgRange
        {
            get { return TWO_ARG_RANGE; }
        }
        public override string HelpMessage
        {
            get
            {
                return GetDefaultHelpWithCustomUsage($"usage: {CMD_PREFIX} {CommandName} <printer> <fileOnPrinter> [<options>]\n");
            }
        }
        /// <summary>
        /// The examples show both output targets and each connection style the constructor's
        /// options allow.
        /// </summary>
        public override string GetExamples()
        {
            StringBuilder examplesBuilder = new StringBuilder();
            examplesBuilder
           .Append("Fetch a file on the printer and output contents to command line\n");
            examplesBuilder.AppendFormat("\t{0} {1} 1.2.3.4 E:FILE.ZPL\n", CMD_PREFIX, CommandName);
            examplesBuilder.Append("Fetch a file on the printer and save to a local file\n");
            examplesBuilder.AppendFormat("\t{0} {1} 1.2.3.4 E:FILE.ZPL --{2} local.zpl\n",
           CMD_PREFIX, CommandName, SAVE_OPTION.LongName);
            examplesBuilder.Append("Fetch a file on the printer via ZDesigner Driver and output contents to command line\n");
            examplesBuilder.AppendFormat("\t{0} {1} \"ZDesigner QLn320\" E:FILE.ZPL --{2}\n", CMD_PREFIX, CommandName, DRIVER_OPTION.LongName);
            examplesBuilder
           .Append("Fetch a file on the printer via port 6101 and output contents to command line\n"
           );
            examplesBuilder.AppendFormat("\t{0} {1} 1.2.3.4:6101 E:FILE.ZPL\n", CMD_PREFIX, CommandName);
            examplesBuilder
           .Append("Fetch a file on the printer via FTP and output contents to command line\n");
            examplesBuilder.AppendFormat("\t{0} {1} 1.2.3.4 E:FILE.ZPL --{2} ftpPassword\n",
           CMD_PREFIX, CommandName, FTP_PASSWORD.LongName);
            examplesBuilder.Append("Fetch a file on the printer via Driverless USB and output contents to command line\n");
            examplesBuilder.AppendFormat("\t{0} {1} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" E:FILE.ZPL\n", CMD_PREFIX, CommandName);
            examplesBuilder.Append("Fetch a file on the printer via Bluetooth and output contents to command line\n");
            examplesBuilder.AppendFormat("\t{0} {1} BT:11:22:33:44:55:66 E:FILE.ZPL", CMD_PREFIX, CommandName);
            return examplesBuilder.ToString();
        }
    }
}

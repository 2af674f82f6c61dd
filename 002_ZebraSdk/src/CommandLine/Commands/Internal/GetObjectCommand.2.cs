/*
 * Fetches one file from a printer and either saves it to a local path or prints it to the console
 * as UTF-8 text. Run picks the output stream first, then fetches the file, over FTP when a
 * password is given and by the regular call otherwise, and writes the returned bytes to that
 * stream. The finally block decides what happens to the stream: a file is disposed, while an
 * in-memory buffer is rewound and written to the console.
 */
using System;
using System.IO;
using System.Text;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;

namespace Zebra.Sdk.CommandLine.Commands.Internal {
    internal class GetObjectCommand : Command {

        private static Option SAVE_OPTION = new Option("s", "save", "Save to local file").AddArg("filePath", true);
        /// <summary>
        /// The presence of this flag alone selects the FTP path in Run, and its value is passed
        /// through as the password.
        /// </summary>
        private static Option FTP_PASSWORD = new Option("p", "password", "FTP Password (if specified will only attempt FTP retrieval)").AddArg("password", true);

        /// <summary>
        /// Positional argument slots within TWO_ARG_RANGE: the connection first, the file name on
        /// the printer second.
        /// </summary>
        private static int CONNECTION_ARG_INDEX = 0;
        private static int FILE_PATH_INDEX = 1;

        public GetObjectCommand() {
            options.Add(SAVE_OPTION);
            options.Add(FTP_PASSWORD);
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);

            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        public override string CommandName {
            get { return "get"; }
        }

        public override string Description {
            get { return "Retrieves files from the printer."; }
        }

        public override void Run(ParsedArguments opts) {
            Stream output = null;
            try {
                // Read before the presence check, but only used when the flag is present.
                string saveFilePath = opts.GetOptionArgument(SAVE_OPTION);
                if (opts.ContainsOption(SAVE_OPTION)) {
                    VerboseFormatPrint("Output going to file {0}\n", saveFilePath);
                    // FileMode.Create makes a new file or truncates an existing one. This happens
                    // before the fetch, so an existing local file is emptied even if the fetch
                    // then fails.
                    output = new FileStream(saveFilePath, FileMode.Create);
                } else {
                    VerbosePrint("Output going to system out");
                    // Without --save, the bytes are buffered in memory and printed only in the
                    // finally block.
                    output = new MemoryStream();
                }

                // The raw argument is kept for the verbose messages. GetConnectionFromArgs turns
                // it into the connection string passed to the fetch calls.
                string connString = opts.GetArg(CONNECTION_ARG_INDEX);
                if (opts.ContainsOption(FTP_PASSWORD)) {
                    VerboseFormatPrint("Preparing to fetch file {0} on printer at {1} via FTP\n", opts.GetArg(FILE_PATH_INDEX), connString);
                    byte[] fileContents = PrinterUtil.GetObjectFromPrinterViaFtp(GetConnectionFromArgs(opts, connString), opts.GetArg(FILE_PATH_INDEX),
                            opts.GetOptionArgument(FTP_PASSWORD));
                    output.Write(fileContents, 0, fileContents.Length);
                } else {
                    VerboseFormatPrint("Preparing to fetch file {0} on printer at {1}\n", opts.GetArg(FILE_PATH_INDEX), connString);
                    byte[] fileContents = PrinterUtil.GetObjectFromPrinter(GetConnectionFromArgs(opts, connString), opts.GetArg(FILE_PATH_INDEX));
                    output.Write(fileContents, 0, fileContents.Length);
                }
            } finally {
                // Runs even when the fetch throws: a file is closed, and a memory buffer prints
                // whatever was written to it. If creating the FileStream threw, output is still
                // null and neither branch runs.
                if (output is FileStream) {
                    output.Dispose();
                } else if (output is MemoryStream) {
                    if (output != null) {
                        output.Position = 0;
                        // Disposing the reader also disposes the memory stream. The whole buffer
                        // is read using Length cast to int, decoded as UTF-8 and written with no
                        // trailing newline.
                        using (BinaryReader reader = new BinaryReader(output)) {
                            byte[] bytes = reader.ReadBytes((int) output.Length);
                            Console.Write(Encoding.UTF8.GetString(bytes));
                        }
                    }
                }
            }
        }

        protected override Range ExpectedArgRange {
            get { return ZebraCommandConstants.TWO_ARG_RANGE; }
        }

        public override string HelpMessage {
            get {
                return GetDefaultHelpWithCustomUsage("usage: " + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " <printer> <fileOnPrinter> [<options>]\n");
            }
        }

        /// <summary>
        /// The examples cover console output, saving to a file, the driver, a non-default port,
        /// FTP, direct USB and Bluetooth. The last line has no trailing newline.
        /// </summary>
        public override string GetExamples() {
            StringBuilder sb = new StringBuilder();
            sb.Append("Fetch a file on the printer and output contents to command line\n");
            sb.AppendFormat("\t{0} {1} 1.2.3.4 E:FILE.ZPL\n", ZebraCommandConstants.CMD_PREFIX, CommandName);

            sb.Append("Fetch a file on the printer and save to a local file\n");
            sb.AppendFormat("\t{0} {1} 1.2.3.4 E:FILE.ZPL --{2} local.zpl\n", ZebraCommandConstants.CMD_PREFIX, CommandName, SAVE_OPTION.LongName);

            sb.Append("Fetch a file on the printer via ZDesigner Driver and output contents to command line\n");
            sb.AppendFormat("\t{0} {1} {2} E:FILE.ZPL --{3}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, "\"ZDesigner QLn320\"", ZebraCommandConstants.DRIVER_OPTION.LongName);

            sb.Append("Fetch a file on the printer via port 6101 and output contents to command line\n");
            sb.AppendFormat("\t{0} {1} 1.2.3.4:6101 E:FILE.ZPL\n", ZebraCommandConstants.CMD_PREFIX, CommandName);

            sb.Append("Fetch a file on the printer via FTP and output contents to command line\n");
            sb.AppendFormat("\t{0} {1} 1.2.3.4 E:FILE.ZPL --{2} ftpPassword\n", ZebraCommandConstants.CMD_PREFIX, CommandName, FTP_PASSWORD.LongName);

            sb.Append("Fetch a file on the printer via Driverless USB and output contents to command line\n");
            sb.AppendFormat("\t{0} {1} {2} E:FILE.ZPL\n", ZebraCommandConstants.CMD_PREFIX, CommandName, "\"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\"");
            
            sb.Append("Fetch a file on the printer via Bluetooth and output contents to command line\n");
            sb.AppendFormat("\t{0} {1} {2} E:FILE.ZPL", ZebraCommandConstants.CMD_PREFIX, CommandName, "BT:11:22:33:44:55:66");
            return sb.ToString();
        }
    }
}

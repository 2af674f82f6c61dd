/*
 * Implements the "sendJSON" command: it opens a printer connection, sends JSON text through
 * SendJsonOperation and prints the printer's reply. Run builds and opens the connection first,
 * because ZebraPrinterFactory.GetLinkOsPrinter needs it open; the connection and control language
 * of the resulting printer are then handed to the operation. The JSON comes from a file when the
 * data argument is an existing file path, from the argument text otherwise, or from one line of
 * standard input when there is no data argument. The finally block closes the connection on
 * success and on failure. The -e encoding decodes the file and standard-input sources; argument
 * text is used as given.
 */
using System;
using System.IO;
using System.Text;
using Zebra.Sdk.CommandLine;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Printer.Operations.Internal;
using Zebra.Sdk.Util.Internal;
using Range = Zebra.Sdk.Util.Internal.Range;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    internal class SendJSONCommand : Command
    {
        /// <summary>
        /// The option's value is turned into an Encoding by Encoding.GetEncoding. An unrecognized
        /// name throws there, after the connection has already been opened.
        /// </summary>
        private static Option ENCODING_OPTION = new Option("e", "encoding", "Sets the transfer encoding, defaults to UTF-8.")
                .AddArg("type", true);
        private static String DEFAULT_ENCODING = "utf-8";

        private static int CONNECTION_ARG_INDEX = 0;
        private static int DATA_ARG_INDEX = 1;

        public SendJSONCommand()
        {
            options.Add(ENCODING_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);
            // Besides the transport options, this command accepts the silent option, which only
            // hides the printer's response.
            options.Add(ZebraCommandConstants.SILENT_OPTION);
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        public override String CommandName { get { return "sendJSON"; } }

        public override String Description { get { return "Sends JSON data to the printer."; } }

        public override void Run(ParsedArguments opts)
        {
            String data = opts.GetArg(DATA_ARG_INDEX);
            String connection = opts.GetArg(CONNECTION_ARG_INDEX);

            // A call with no arguments at all is rejected before any connection work, with an
            // argument error rather than a connection error.
            if (opts.ArgSize == 0)
            {
                throw new ArgumentException("No arguments specified.");
            }
            // A missing connection argument skips the whole try block and leads to the
            // ConnectionException below.
            if (connection != null)
            {
                // GetConnectionFromArgs yields a connection string, which ConnectionBuilder.Build
                // turns into the Connection object that the finally block later closes.
                Connection dataConnection = ConnectionBuilder.Build(GetConnectionFromArgs(opts, connection));

                try
                {
                    // Open has to come first, because the factory call below uses this connection
                    // to obtain the Link-OS printer.
                    dataConnection.Open();
                    ZebraPrinterLinkOs printer = ZebraPrinterFactory.GetLinkOsPrinter(dataConnection);

                    if (data != null)
                    {
                        if (IsValidFile(data))
                        {
                            VerbosePrint("Sending JSON data from file " + data);
                            // The whole file is read into memory and decoded with the chosen
                            // encoding before it is sent as one JSON string.
                            String fileData = File.ReadAllText(data, Encoding.GetEncoding(GetEncoding(opts)));
                            // The operation uses the printer's own connection and control
                            // language, so it goes over the connection opened above.
                            SendJsonOperation send = new SendJsonOperation(printer.Connection, printer.PrinterControlLanguage, fileData);
                            ExecuteAndCheckResponse(opts, send);
                        }
                        else
                        {
                            VerbosePrint("Sending JSON data");
                            // Text that is not an existing file path, such as {"ip.port":null}, is
                            // sent as the JSON itself.
                            SendJsonOperation send = new SendJsonOperation(printer.Connection, printer.PrinterControlLanguage, data);
                            ExecuteAndCheckResponse(opts, send);
                        }
                    }
                    else
                    {
                        VerbosePrint("Reading from Console in");
                        // Only one line is read from the console, so multi-line JSON on standard
                        // input is cut at the first line break. If standard input is already at
                        // its end, ReadLine returns null.
                        // The line is decoded from the bytes of standard input with the chosen
                        // encoding, as a file is.
                        string line = new StreamReader(Console.OpenStandardInput(), Encoding.GetEncoding(GetEncoding(opts))).ReadLine();
                        // If standard input was empty, line is null at this point and is still
                        // handed to the operation.
                        SendJsonOperation send = new SendJsonOperation(printer.Connection, printer.PrinterControlLanguage, line);
                        ExecuteAndCheckResponse(opts, send);
                    }
                }
                finally
                {
                    // Runs whether the send succeeded or threw, so an open connection is never
                    // left behind by Run.
                    dataConnection.Close();
                }
            }
            else
            {
                throw new ConnectionException("Invalid connection");
            }
        }

        /// <summary>
        /// Returns true only when a file exists at the path. Directories and paths that do not
        /// exist give false. Any exception raised while the text is treated as a path also gives
        /// false, so arbitrary JSON text falls through to being sent as data.
        /// </summary>
        private static bool IsValidFile(String filePath)
        {
            bool isValid = false;
            try
            {
                FileInfo dataFile = new FileInfo(filePath);
                isValid = dataFile.Exists;
            }
            catch (Exception)
            {
                // ignore
            }
            return isValid;
        }

        /// <summary>
        /// The operation always runs. The silent option only decides whether its response string is
        /// written to the console.
        /// </summary>
        private void ExecuteAndCheckResponse(ParsedArguments opts, SendJsonOperation send)
        {
            String response = send.Execute();
            if (!opts.ContainsOption(ZebraCommandConstants.SILENT_OPTION))
            {
                Console.WriteLine(response);
            }
        }

        private String GetEncoding(ParsedArguments opts)
        {
            return opts.ContainsOption(ENCODING_OPTION) ? opts.GetOptionArgument(ENCODING_OPTION) : DEFAULT_ENCODING;
        }

        /// <summary>
        /// Returns the shared range constant. Run still checks separately for zero arguments and a
        /// missing connection.
        /// </summary>
        protected override Util.Internal.Range ExpectedArgRange
        {
            get
            {
                return ZebraCommandConstants.TWO_ARG_RANGE;
            }
        }

        public override String HelpMessage
        {
            get
            {
                return GetDefaultHelpWithCustomUsage("usage: " + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " <printer> <data/file> [<options>]\n");
            }
        }

        public override String GetExamples()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Set a setting on the printer\n");
            // The escaped literals print as backslash-quote pairs, so the help shows
            // {}{\"ip.port\":\"9100\"}.
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " 1.2.3.4 {}{\\\"ip.port\\\":\\\"9100\\\"}\n");
            sb.Append("Retrieve a setting from the printer\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " 1.2.3.4 {}{\\\"ip.port\\\":null}\n");
            sb.Append("Set/Retrieve a setting to a printer from a file and suppress response.\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " 1.2.3.4 /path/to/my/file.txt -" + ZebraCommandConstants.SILENT_OPTION.Name + "\n");
            sb.Append("Set/Retrieve a setting to a printer via ZDesigner Driver.\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " \"ZDesigner QLn320\" /path/to/my/file.txt --" + ZebraCommandConstants.DRIVER_OPTION.LongName + "\n");
            sb.Append("Set/Retrieve a setting to a printer via port 9100 using verbose mode\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " 1.2.3.4 /path/to/my/file.txt --" + ZebraCommandConstants.TCP_OPTION.LongName + " --" + ZebraCommandConstants.VERBOSE_OPTION.LongName + "\n");
            sb.Append("Set/Retrieve a setting to a printer via Driverless USB\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" /path/to/my/file.txt\n");
            sb.Append("Set/Retrieve a setting to a printer via Bluetooth\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " BT:11:22:33:44:55:66 /path/to/my/file.txt");
            return sb.ToString();
        }
    }
}

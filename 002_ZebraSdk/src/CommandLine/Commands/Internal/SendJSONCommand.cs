/*
 * Sends JSON to a Link-OS printer from the command line and prints what comes back. Run builds and
 * opens a connection from the first argument and wraps it as a Link-OS printer. It then picks the
 * JSON source: the whole text of an existing file named by the second argument, the second
 * argument itself, or one line of standard input when that argument is null. Each source goes
 * through ExecuteAndCheckResponse, which runs a SendJsonOperation and writes the reply unless the
 * silent option is set. GetEncoding decides how file and standard input bytes are decoded, while a
 * literal argument is sent as given.
 */
using System;
using System.IO;
using System.Text;
using Zebra.Sdk.Comm;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer.Operations.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /// <summary>
    /// SendJSONCommand takes a String and sends the data to the printer.
    /// If there is a response, it is printed to console.
    /// TCP, USB, USB Driver, and Bluetooth are supported.
    /// </summary>
    internal class SendJSONCommand : Command
    {
        /// <summary>
        /// Its argument names the encoding handed to Encoding.GetEncoding, and a name .NET does not
        /// know makes that call throw before any JSON is sent.
        /// </summary>
        private static Option ENCODING_OPTION = new Option("e", "encoding", "Sets the transfer encoding, defaults to UTF-8.")
            .AddArg("type", true);

        private static string DEFAULT_ENCODING = "utf-8";

        /// <summary>
        /// Positions among the positional arguments: index 0 is the printer connection and index 1
        /// is the data or file path.
        /// </summary>
        private static int CONNECTION_ARG_INDEX = 0;

        private static int DATA_ARG_INDEX = 1;

        public SendJSONCommand() : base()
        {
            options.Add(ENCODING_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);
            options.Add(ZebraCommandConstants.SILENT_OPTION);
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        public override string CommandName
        {
            get { return "sendJSON"; }
        }

        public override string Description
        {
            get { return "Sends JSON data to the printer."; }
        }

        public override void Run(ParsedArguments opts)
        {
            // Both lookups happen before the count check, and a null data value selects the
            // standard input branch below.
            String data = opts.GetArg(DATA_ARG_INDEX);
            String printer = opts.GetArg(CONNECTION_ARG_INDEX);

            if (opts.ArgSize == 0)
            {
                throw new ArgumentException("No arguments specified.");
            }

            if (printer != null)
            {
                // GetConnectionFromArgs combines the printer argument with any transport option
                // into a connection string for ConnectionBuilder. Open sits inside the try, so the
                // finally closes the connection even when opening fails.
                Connection printerConnection = ConnectionBuilder.Build(GetConnectionFromArgs(opts, printer));

                try
                {
                    printerConnection.Open();

                    ZebraPrinterLinkOs zebraPrinter = ZebraPrinterFactory.GetLinkOsPrinter(printerConnection);

                    if (data != null)
                    {
                        // An argument naming an existing file is read as JSON. Anything else is
                        // sent verbatim, including text such as {"ip.port":null} that FileInfo
                        // cannot find or rejects.
                        if (IsValidFile(data))
                        {
                            VerbosePrint("Sending JSON data from file " + data);
                            // Reads the whole file at once, so a JSON document spread over several
                            // lines stays intact.
                            string jsonData = File.ReadAllText(data, Encoding.GetEncoding(GetEncoding(opts)));
                            SendJsonOperation send = new SendJsonOperation(zebraPrinter.Connection, zebraPrinter.PrinterControlLanguage, jsonData);
                            ExecuteAndCheckResponse(opts, send);
                        }
                        else
                        {
                            VerbosePrint("Sending JSON data");
                            SendJsonOperation send = new SendJsonOperation(zebraPrinter.Connection, zebraPrinter.PrinterControlLanguage, data);
                            ExecuteAndCheckResponse(opts, send);
                        }                    
                    }
                    else
                    {
                        VerbosePrint("Reading from Console in");

                        // The line is decoded from the bytes of standard input with the chosen
                        // encoding, as a file is.
                        string source = new StreamReader(Console.OpenStandardInput(), Encoding.GetEncoding(GetEncoding(opts))).ReadLine();
                        // Only the first line of input is read, so the JSON must sit on a single
                        // line. At end of input ReadLine yields null, and that null is what the
                        // operation receives.
                        SendJsonOperation send = new SendJsonOperation(zebraPrinter.Connection, zebraPrinter.PrinterControlLanguage, source);
                        ExecuteAndCheckResponse(opts, send);
                    }
                }
                finally
                {
                    // Runs whether reading, decoding or sending succeeded or threw, so the printer
                    // link is released in every case.
                    printerConnection.Close();
                }
            }
            else
            {
                // Reached when arguments were given but the connection argument came back null.
                throw new ConnectionException("Invalid connection");
            }
        }

        /// <summary>
        /// Returns true only when the path names an existing file. Any exception FileInfo raises
        /// for a malformed path is swallowed and yields false, so such text falls through to being
        /// sent as literal JSON.
        /// </summary>
        private static bool IsValidFile(string filePath)
        {
            bool valid = false;

            try
            {
                FileInfo fi = new FileInfo(filePath);
                if (fi.Exists)
                {
                    valid = true;
                }
            } catch (System.Exception) {}

            return valid;
        }

        private void ExecuteAndCheckResponse(ParsedArguments opts, SendJsonOperation send)
        {
            // Execute works on the connection Run opened, and its reply is the text printed below.
            String response = send.Execute();

            // Output the response, if there is one.
            if (!opts.ContainsOption(ZebraCommandConstants.SILENT_OPTION))
            {
                Console.WriteLine(response);
            }
        }

        /// <summary>
        /// With the encoding option given as latin1 this returns "latin1"; without the option it
        /// returns "utf-8". Only the name is returned, and it is resolved by Encoding.GetEncoding
        /// at each use.
        /// </summary>
        private string GetEncoding(ParsedArguments opts)
        {
            if (!opts.ContainsOption(ENCODING_OPTION))
            {
                return DEFAULT_ENCODING;
            }
            return opts.GetOptionArgument(ENCODING_OPTION);
        }

        protected override CommandRange ExpectedArgRange
        {
            get { return ZebraCommandConstants.TWO_ARG_RANGE; }
        }

        public override string HelpMessage
        {
            get { return GetDefaultHelpWithCustomUsage($"usage: {ZebraCommandConstants.CMD_PREFIX} {CommandName} <printer> <data/file> [<options>]\n"); }
        }

        public override string GetExamples()
        {
            var builder = new StringBuilder();
            builder.Append("Set a setting on the printer\n");
            // In the interpolated string {{ and }} become single braces, so this line prints
            // {}{\"ip.port\":\"9100\"} with the backslashes kept literally.
            builder.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} 1.2.3.4 {{}}{{\\\"ip.port\\\":\\\"9100\\\"}}\n");
            builder.Append("Retrieve a setting from the printer\n");
            builder.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} 1.2.3.4 {{}}{{\\\"ip.port\\\":null}}\n");
            builder.Append("Set/Retrieve a setting to a printer from a file and suppress response.\n");
            builder.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} 1.2.3.4 /path/to/my/file.txt -{ZebraCommandConstants.SILENT_OPTION.Name}\n");
            builder.Append("Set/Retrieve a setting to a printer via ZDesigner Driver.\n");
            builder.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} \"ZDesigner QLn320\" /path/to/my/file.txt --{ZebraCommandConstants.DRIVER_OPTION.LongName}\n");
            builder.Append("Set/Retrieve a setting to a printer via port 9100 using verbose mode\n");
            builder.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} 1.2.3.4 /path/to/my/file.txt --{ZebraCommandConstants.TCP_OPTION.LongName} --{ZebraCommandConstants.VERBOSE_OPTION.LongName}\n");
            builder.Append("Set/Retrieve a setting to a printer via Driverless USB\n");
            builder.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" /path/to/my/file.txt\n");
            builder.Append("Set/Retrieve a setting to a printer via Bluetooth\n");
            builder.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} BT:11:22:33:44:55:66 /path/to/my/file.txt");
            return builder.ToString();
        }
    }
}

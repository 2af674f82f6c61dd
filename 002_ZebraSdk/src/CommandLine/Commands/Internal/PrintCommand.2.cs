using System;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;
using System.Text;
using System.IO;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /// <summary>
    /// Merges XML or CSV data with a template and sends the result to a printer, optionally saving
    /// the generated output to a file.
    /// </summary>
    internal class PrintCommand : Command
    {
        /// <summary>
        /// Option for specifying the template file
        /// </summary>
        private static readonly Option TEMPLATE_FILE = new Option("t", "template", "Template File").AddArg("filePath", true);

        /// <summary>
        /// Option for specifying the save output file
        /// </summary>
        private static readonly Option SAVE_OPTION = new Option("s", "save", "Save output to file").AddArg("filePath", true);

        /// <summary>
        /// Option for specifying the quantity of labels to print
        /// </summary>
        private static readonly Option QUANTITY_OPTION = new Option("q", "quantity", "Label Quantity").AddArg("num", true);

        /// <summary>
        /// Option for specifying an XML print
        /// </summary>
        private static readonly Option XML_OPTION = new Option("x", "xml", "XML print");

        /// <summary>
        /// Option for specifying a CSV print
        /// </summary>
        private static readonly Option CSV_OPTION = new Option("c", "csv", "CSV print");

        /// <summary>
        /// Index of the connection Argument
        /// </summary>
        private static readonly int CONNECTION_ARG_INDEX = 0;

        /// <summary>
        /// Index of print argument
        /// </summary>
        private static readonly int PRINT_ARG_INDEX = 1;

        /// <summary>
        /// Argument range for this command
        /// </summary>
        private static readonly Range ARG_RANGE = new Range(1, 2);

        /// <summary>
        /// Constructor.
        /// </summary>
        public PrintCommand()
        {
            // Add Template option
            options.Add(TEMPLATE_FILE);

            // Add Save option
            options.Add(SAVE_OPTION);

            // Add Quantity option
            options.Add(QUANTITY_OPTION);

            // Add Xml option
            options.Add(XML_OPTION);

            // Add Csv option
            options.Add(CSV_OPTION);

            // Add TCP option
            options.Add(ZebraCommandConstants.TCP_OPTION);

            // Add Driver option
            options.Add(ZebraCommandConstants.DRIVER_OPTION);

            // Add Usb option
            options.Add(ZebraCommandConstants.USB_OPTION);

            // Add Bluetooth Option
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);

            // Add option group for options that can be used independent of each other  
            // for example csv, xml
            groups.Add(new OptionGroup().CreateGroup( new Option[] { XML_OPTION, CSV_OPTION }));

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
                return "print";
            }
        }

        /// <summary>
        /// <see cref="Zebra.Sdk.CommandLine.Internal.Command.Description"/>
        /// </summary>
        public override string Description
        {
            get
            {
                return "Print XML or CSV files.";
            }
        }

        /// <summary>
        /// <see cref="Zebra.Sdk.CommandLine.Internal.Command.Run"/>.
        /// </summary>
        public override void Run(ParsedArguments opts)
        {
            // Both streams start as null so the finally block can tell which were opened before
            // any failure.
            Stream inputSource = null;
            Stream saveStream = null;
            try
            {
                inputSource = GetInputSource(opts);

                string templateFile = GetTemplateFile(opts);

                // The quantity stays a raw string, unparsed and unchecked here; null means the
                // option was not given.
                string quantity = opts.ContainsOption(QUANTITY_OPTION) ? opts.GetOptionArgument(QUANTITY_OPTION) : null;

                // Setup the saving of the output to file if the save option has been used.
                // Or stream to memory otherwise.
                saveStream = opts.ContainsOption(SAVE_OPTION) ? new FileStream(opts.GetOptionArgument(SAVE_OPTION), FileMode.Create) : (Stream)new MemoryStream(); 

                if (opts.ContainsOption(XML_OPTION))
                {
                    VerbosePrint("Xml Print...");
                    XmlPrinter.Print(GetConnectionFromArgs(opts, opts.GetArg(CONNECTION_ARG_INDEX)), inputSource, templateFile, quantity, saveStream, isVerbose);
                }
                else if (opts.ContainsOption(CSV_OPTION))
                {
                    VerbosePrint("Csv Print...");
                    CsvPrinter.Print(GetConnectionFromArgs(opts, opts.GetArg(CONNECTION_ARG_INDEX)), inputSource, templateFile, quantity, saveStream, isVerbose);
                }
                else
                {
                    // Thrown only after both streams are open; the finally block still runs and
                    // disposes them.
                    throw new ArgumentException("Either --xml or --csv option must be specified");
                }
            }
            finally
            {
                if (saveStream != null )
                {   // To support when we save to both std out and to file.
                    // Only FileStream and MemoryStream are handled; the memory case echoes the
                    // generated output to the console even if printing failed partway.
                    switch ( saveStream)
                    {
                        case FileStream fs:
                            saveStream.Dispose();
                            break;
                        case MemoryStream ms:
                            // Reset the stream cursor
                            saveStream.Position = 0;
                            // Output to console
                            Console.Write( Encoding.UTF8.GetString(((MemoryStream)saveStream).ToArray()) );
                            saveStream.Dispose();
                            break;
                    }
                }

                if (inputSource != null)
                {
                    switch (inputSource)
                    {
                        // Standard input is read into a MemoryStream, so it is disposed here too.
                        case MemoryStream ms: inputSource.Dispose(); break;
                        case FileStream fs: inputSource.Dispose(); break;
                    }
                }
            }
        }

        /// <summary>
        /// Try and get the template file from the arguments the user supplied.
        /// </summary>
        /// <param name="opts"> arguments supplied by the user </param>
        /// <returns> Template file as a string </returns>
        private string GetTemplateFile(ParsedArguments opts)
        {
            string templateFile = null;
            if (opts.ContainsOption(TEMPLATE_FILE))
            {
                templateFile = opts.GetOptionArgument(TEMPLATE_FILE);
            }
            return templateFile;
        }

        /// <summary>
        /// Retrieve the input source is either a file (if supplied by user) or std in (ie piping). <br />
        /// </summary>
        /// <param name="opts"> arguments defined by the user </param>
        /// <returns> Stream representing the input source </returns>
        private Stream GetInputSource(ParsedArguments opts)
        {
            Stream inputSource;
            // The second argument is treated as a file path only if such a file exists; otherwise
            // its text is printed as the data itself, e.g. "hello,world" becomes a one-line CSV.
            string inputArg = opts.GetArg(PRINT_ARG_INDEX);
            if (inputArg != null)
            {
                // Check if this is a valid file, if so use it
                if (IsValidFile(inputArg))
                {
                    VerbosePrint("Using file " + inputArg);
                    inputSource = new FileStream(inputArg, FileMode.Open, FileAccess.Read);
                }
                // If not just return the raw data
                else
                {
                    Console.WriteLine("Could not find file, interpreting second argument as data.");
                    inputSource = new MemoryStream(Encoding.UTF8.GetBytes(inputArg));
                }
            }
            else
            {
                // Peek returns -1 at end of input, so an empty or closed standard input fails
                // early instead of sending nothing to the printer.
                if (Console.In.Peek() == -1)
                {
                    throw new System.IO.IOException("No data to read from standard in.");
                }
                // Read through Console.In: its peek has already taken the first bytes off the raw input.
                inputSource = new MemoryStream(Encoding.UTF8.GetBytes(Console.In.ReadToEnd()));
            }

            return inputSource;
        }

        /// <summary>
        /// Whether the supplied file path represents a valid file.
        /// </summary>
        /// <param name="filePath"> path to the file </param>
        /// <returns> true if the file is a valid file. Otherwise false</returns>
        private static bool IsValidFile(string filePath)
        {
            bool valid = false;
            try
            {
                // A path with invalid characters throws here; the empty catch turns that into "not
                // a file", so the text falls back to being used as data.
                FileInfo info = new FileInfo(filePath);
                valid = info.Exists;
            }
            catch
            {
            }
            return valid;
        }

        /// <summary>
        /// <see cref="Zebra.Sdk.Command.Line.Commands.Internal.Command.ExpectedArgRange"/>
        /// </summary>
        protected override Range ExpectedArgRange
        {
            get
            {
                // The data argument is optional because it can come from standard input instead.
                return ARG_RANGE;
            }
        }

        /// <summary>
        /// <see cref="Zebra.Sdk.Command.Line.Commands.Internal.Command.HelpMessage"/>
        /// </summary>
        public override string HelpMessage
        {
            get
            {
                return GetDefaultHelpWithCustomUsage("usage: " + ZebraCommandConstants.CMD_PREFIX + " " + CommandName +
                    " <printer> <fileToPrint> [<options>]\n");
            }
        }

        /// <summary>
        /// <see cref="Zebra.Sdk.Command.Line.Commands.Internal.Command.GetExamples"/>
        /// </summary>
        public override string GetExamples()
        {
            StringBuilder examples = new StringBuilder();
            examples.Append("Print an XML file using a template file\n");
            examples.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " 1.2.3.4 /path/to/my/file.xml --" + TEMPLATE_FILE.LongName
                   + " /path/to/template.zpl --" + XML_OPTION.LongName + "\n");
            examples.Append("Print a CSV file using a template file, and save generated output to file\n");
            examples.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " 1.2.3.4 /path/to/my/file.csv --" + TEMPLATE_FILE.LongName
                            + " /path/to/template.zpl --" + SAVE_OPTION.LongName + " out.zpl --" + CSV_OPTION.LongName + "\n");
            examples.Append("Print 10 copies of a XML file\n");
            examples.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " 1.2.3.4 /path/to/file.xml --" + TEMPLATE_FILE.LongName + " template.zpl --"
                            + QUANTITY_OPTION.LongName + " 10 --" + XML_OPTION.LongName + "\n");
            examples.Append("Print data using a sample template file [^XA^DFR:template.zpl^FO100,100^A0N,50,50^FN1^FS^FO100,200^A0N,50,50^FN2^FS^XZ]\n");
            examples.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " 1.2.3.4 \"hello,world\" --" + TEMPLATE_FILE.LongName + " template.zpl --"
                            + CSV_OPTION.LongName + "\n");
            examples.Append("Print 2 copies of the data via ZDesigner Driver with verbose output\n");
            examples.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " \"ZDesigner QLn320\" \"hello,world\" --" + TEMPLATE_FILE.LongName +
                            " template.zpl --" + QUANTITY_OPTION.LongName + " 2 --" + ZebraCommandConstants.DRIVER_OPTION.LongName + " --" +
                            ZebraCommandConstants.VERBOSE_OPTION.LongName + " --" + CSV_OPTION.LongName + "\n");
            examples.Append("Print 2 copies of the data via Driverless USB with verbose output\n");
            examples.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" \"hello,world\" --" + TEMPLATE_FILE.LongName +
                            " template.zpl --" + QUANTITY_OPTION.LongName + " 2 --" + ZebraCommandConstants.VERBOSE_OPTION.LongName + " --" + CSV_OPTION.LongName + "\n");
            examples.Append("Print 2 copies of the data via Bluetooth with verbose output\n");
            examples.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " BT:11:22:33:44:55:66 \"hello,world\" --" + TEMPLATE_FILE.LongName +
                            " template.zpl --" + QUANTITY_OPTION.LongName + " 2 --" + ZebraCommandConstants.VERBOSE_OPTION.LongName + " --" + CSV_OPTION.LongName);
            return examples.ToString();
        }
    }
}

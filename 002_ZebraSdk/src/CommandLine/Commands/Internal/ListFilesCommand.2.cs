using System.Collections.Generic;
using System.Text;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;
using Newtonsoft.Json;
using System.Xml;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /// <summary>
    /// Lists files stored on a printer as plain text, indented JSON or XML, optionally narrowed by
    /// a filter argument.
    /// </summary>
    internal class ListFilesCommand: Command
    {
        /// <summary>
        /// Argument range for this command
        /// </summary>
        private static Range ARG_RANGE = new Range(1,2);

        /// <summary>
        /// Index of printer connection argument
        /// </summary>
        private static int CONNECTION_ARG_INDEX = 0;

        /// <summary>
        /// Index of filter argument
        /// </summary>
        private static int FILTER_INDEX = 1;

        /// <summary>
        /// Constant default filter
        /// </summary>
        private static string DEFAULT_FILTER = "*:*.*";

        /// <summary>
        /// Xml output file option
        /// </summary>
        private static Option XML_OPTION = new Option("x", "xml", "Output files as XML");

        /// <summary>
        /// JSON output option
        /// </summary>
        private static Option JSON_OPTION = new Option("j", "json", "Output files as JSON");

        /// <summary>
        /// Constructor
        /// </summary>
        public ListFilesCommand()
        {
            // Add Driver Option
            options.Add(ZebraCommandConstants.DRIVER_OPTION);

            // Add Usb Option
            options.Add(ZebraCommandConstants.USB_OPTION);

            // Add TCP Option
            options.Add(ZebraCommandConstants.TCP_OPTION);

            // Add Bluetooth Option
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);

            // Add Xml Option
            options.Add(XML_OPTION);

            // Add Json Option
            options.Add(JSON_OPTION);

            // Add TCP USB option group
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);

            // Verbose and Xml options cannot be used at the same time
            // Verbose and JSON options cannot be used at the same time
            // We need to add a group for this.
            groups.Add(new OptionGroup().CreateGroup(new Option[] { ZebraCommandConstants.VERBOSE_OPTION, XML_OPTION, JSON_OPTION }));
        }

        /// <summary>
        /// <see cref="Zebra.Sdk.CommandLine.Internal.Command.CommandName"/>
        /// </summary>
        public override string CommandName
        {
            get
            {
                return "ls";
            }
        }
        
        /// <summary>
        /// <see cref="Zebra.Sdk.CommandLine.Internal.Command.Description"/>
        /// </summary>
        public override string Description
        {
            get
            {
                return "Lists the files on the remote printer.";
            }
        }

        /// <summary>
        /// <see cref="Zebra.Sdk.CommandLine.Internal.Command.Run"/>.
        /// </summary>
        public override void Run(ParsedArguments opts)
        {
            // The filter is the optional second argument; when it is absent the default pattern is
            // used, so the call to the printer always gets a non-null filter.
            string filter;
            // Check if a specific filter has been specified
            if(opts.GetArg(FILTER_INDEX) != null)
            {
                filter = opts.GetArg(FILTER_INDEX);
                VerboseFormatPrint("Listing files matching {0}\n", filter);
            }
            // Otherwise print with blank filter
            else
            {
                VerbosePrint("Listing all files");
                // "*:*.*" matches any file name with any extension, which is why it serves as the
                // list-everything default.
                filter = DEFAULT_FILTER;
            }
            // Output options
            string [] listOfFiles = PrinterUtil.ListFiles(GetConnectionFromArgs(opts, opts.GetArg(CONNECTION_ARG_INDEX)), filter);
            // An empty result prints one fixed message in every output mode, so a JSON or XML
            // caller gets plain text rather than an empty document when nothing matches.
            if(listOfFiles.Length == 0)
            {
                System.Console.WriteLine("No files found.");
            }
            else
            {
                ListFiles(listOfFiles, opts);
            }
        }
        /// <summary>
        /// Output the list of files.<br/>
        /// Files can be output as JSON, XML or as plain text based on the options specified.
        /// </summary>
        /// <param name="listOfFiles"> The list of files to output </param>
        /// <param name="opts"> arguments defined by the user containing the list of options </param>
        private void ListFiles(string[] listOfFiles, ParsedArguments opts)
        {
            // JSON is checked before XML; the option group is what keeps the two apart, so this
            // order only decides which wins if both ever get through.
            if(opts.ContainsOption(JSON_OPTION))
            {
                // The array sits under a single "files" key, so two files give {"files":
                // ["E:A.ZPL", "E:B.ZPL"]}.
                Dictionary<string, string[]> files = new Dictionary<string, string[]> {
                               {"files",listOfFiles}
                            };
                System.Console.WriteLine(JsonConvert.SerializeObject(files, Newtonsoft.Json.Formatting.Indented));
            }
            else if(opts.ContainsOption(XML_OPTION))
            {
                PrintFilesAsXml(listOfFiles);
            }
            else
            {
                foreach (var listOfFile in listOfFiles)
                {
                    System.Console.WriteLine(listOfFile);
                }
            }
        }
        /// <summary>
        /// Output list of files as XML
        /// </summary>
        /// <param name="listOfFiles"> list of files to ouput as XML </param>
        private void PrintFilesAsXml(string[] listOfFiles)
        {
            XmlDocument doc = new XmlDocument();
            // The root element is only created here, never appended to the document; just this
            // element and its FILE children are serialized.
            XmlElement filesElement = doc.CreateElement("PRINTER_FILES");
            foreach(string file in listOfFiles)
            {
                XmlElement currentFileElement = doc.CreateElement("FILE");
                // A text node is used so that characters such as & or < in a file name are escaped
                // in the output.
                currentFileElement.AppendChild(doc.CreateTextNode(file));
                filesElement.AppendChild(currentFileElement);
            }
            System.Console.WriteLine(XmlUtil.XmlToString(filesElement));
        }
        /// <summary>
        /// <see cref="Zebra.Sdk.Command.Line.Commands.Internal.Command.ExpectedArgRange"/>
        /// </summary>
        protected override Range ExpectedArgRange
        {
            get
            {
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
                // The filter is optional, matching the argument range of one to two.
                return GetDefaultHelpWithCustomUsage(string.Format("usage: {0} {1} <printer> <optionalFilter>\n",
                    ZebraCommandConstants.CMD_PREFIX, CommandName));
            }
        }

        /// <summary>
        /// <see cref="Zebra.Sdk.Command.Line.Commands.Internal.Command.GetExamples"/>
        /// </summary>
        public override string GetExamples()
        {
            StringBuilder examples = new StringBuilder();
            examples.Append("List all the files on a printer connecting to port 6101\n");
            examples.AppendFormat("\t{0} {1} 1.2.3.4:6101\n", ZebraCommandConstants.CMD_PREFIX, CommandName);
            examples.Append("List all zpl files on the E drive on a printer\n");
            examples.AppendFormat("\t{0} {1} 1.2.3.4 E:*.ZPL\n", ZebraCommandConstants.CMD_PREFIX, CommandName);
            examples.Append("List all zpl files on the E drive on a printer via ZDesigner Driver\n");
            examples.AppendFormat("\t{0} {1} \"ZDesigner QLn320\" E:*.ZPL --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, ZebraCommandConstants.DRIVER_OPTION.LongName);
            examples.Append("List all zpl files on the E drive on a printer outputing as JSON\n");
            examples.AppendFormat("\t{0} {1} 1.2.3.4 E:*.ZPL --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, JSON_OPTION.LongName);
            examples.Append("List all zpl files on the E drive on a printer via Driverless USB\n");
            examples.AppendFormat("\t{0} {1} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" E:*.ZPL\n", ZebraCommandConstants.CMD_PREFIX, CommandName);
            examples.Append("List all zpl files on the E drive on a printer via Bluetooth using verbose mode\n");
            examples.AppendFormat("\t{0} {1} BT:11:22:33:44:55:66 E:*.ZPL --{2}",
                        ZebraCommandConstants.CMD_PREFIX, CommandName, ZebraCommandConstants.VERBOSE_OPTION.LongName);
            return examples.ToString();
        }
    }
}

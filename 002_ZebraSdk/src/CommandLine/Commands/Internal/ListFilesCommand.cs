/*
 * Lists files stored on a printer and prints their names as plain lines, JSON or XML. Run takes a
 * connection argument and an optional name filter, falling back to a pattern used for listing all
 * files when the filter is absent. It asks PrinterUtil for the matching names and stops with a
 * message when there are none. Otherwise ListFiles picks the format, with JSON checked before XML
 * and plain lines as the default.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;
using static Zebra.Sdk.CommandLine.Internal.ZebraCommandConstants;
using System.Xml;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    internal class ListFilesCommand : Command
    {
        /// <summary>
        /// One or two positional arguments: the connection is required, the filter is optional.
        /// </summary>
        private static CommandRange ARG_RANGE = new CommandRange(1, 2);
        private static int CONNECTION_ARG_INDEX = 0;
        private static int FILTER_INDEX = 1;
        /// <summary>
        /// The filter used when none is given, which Run reports as listing all files.
        /// </summary>
        private static string DEFAULT_FILTER = "*:*.*";
        private static Option XML_OPTION = new Option("x", "xml", "Output files as XML");
        private static Option JSON_OPTION = new Option("j", "json", "Output files as JSON");

        public ListFilesCommand()
        {
            options.Add(DRIVER_OPTION);
            options.Add(USB_OPTION);
            options.Add(TCP_OPTION);
            options.Add(BLUETOOTH_OPTION);
            options.Add(XML_OPTION);
            options.Add(JSON_OPTION);
            groups.Add(TCP_USB_GROUP);
            // Verbose, XML and JSON are registered as one option group, in the same way the
            // TCP/USB options are grouped.
            groups.Add(new OptionGroup().CreateGroup(VERBOSE_OPTION, XML_OPTION, JSON_OPTION));
        }
        public override string CommandName
        {
            get { return "ls"; }
        }
        public override string Description
        {
            get { return "Lists the files on the remote printer."; }
        }
        public override void Run(ParsedArguments opts)
        {
            string filter;
            // The second argument is read as null when only the connection was given, which
            // selects the default filter.
            if (opts.GetArg(FILTER_INDEX) != null)
            {
                filter = opts.GetArg(FILTER_INDEX);
                VerboseFormatPrint("Listing files matching {0}\n", filter);
            }
            else
            {
                VerbosePrint("Listing all files");
                filter = DEFAULT_FILTER;
            }
            string[] listOfFiles = PrinterUtil.ListFiles(GetConnectionFromArgs(opts, opts.GetArg(CONNECTION_ARG_INDEX)),
           filter);
            // An empty result prints this message whatever output format was asked for.
            if (listOfFiles.Length == 0)
            {
                Console.WriteLine("No files found.");
                return;
            }
            ListFiles(listOfFiles, opts);
        }

        /// <summary>
        /// JSON is checked first, so if both format options are given the JSON branch wins and XML
        /// is never produced.
        /// </summary>
        private void ListFiles(string[] listOfFiles, ParsedArguments opts)
        {
            if (opts.ContainsOption(JSON_OPTION))
            {
                // The names are wrapped under a single "files" key, giving an indented object such
                // as {"files": ["E:A.ZPL", "E:B.ZPL"]}.
                Dictionary<string, string[]> jsonOutput = new Dictionary<string, string[]>
                {
                    { "files", listOfFiles }
                };
                Console.WriteLine(JsonConvert.SerializeObject(jsonOutput, Newtonsoft.Json.Formatting.Indented));
            }
            else
            {
                if (opts.ContainsOption(XML_OPTION))
                {
                    PrintFilesAsXml(listOfFiles);
                    return;
                }
                foreach (string ofFile in listOfFiles)
                {
                    Console.WriteLine(ofFile);
                }
            }
        }

        /// <summary>
        /// Builds one PRINTER_FILES element with a FILE child per name, for example two names give
        /// two FILE elements in list order.
        /// </summary>
        private void PrintFilesAsXml(string[] listOfFiles)
        {
            XmlDocument document = new XmlDocument();
            XmlElement printerFilesElement = document.CreateElement("PRINTER_FILES");
            foreach (string ofFile in listOfFiles)
            {
                XmlElement xmlElement = document.CreateElement("FILE");
                // Names are added as text nodes, so characters with special meaning in XML are
                // escaped on output.
                xmlElement.AppendChild(document.CreateTextNode(ofFile));
                printerFilesElement.AppendChild(xmlElement);
            }
            // The element is created by the document but never appended to it; only the element
            // itself is turned into a string.
            Console.WriteLine(XmlUtil.XmlToString(printerFilesElement));
        }
        /// <summary>
        /// Uses the one-to-two argument range, so calling with only the printer is accepted.
        /// </summary>
        protected override CommandRange ExpectedArgRange
        {
            get { return ARG_RANGE; }
        }
        public override string HelpMessage
        {
            get
            {
                return GetDefaultHelpWithCustomUsage(string.Format("usage: {0} {1} <printer> " +
                    "<optionalFilter>\n", ZebraCommandConstants.CMD_PREFIX, CommandName));
            }
        }
        public override string GetExamples()
        {
            StringBuilder examplesBuilder = new StringBuilder();
            examplesBuilder.Append("List all the files on a printer connecting to port 6101\n");
            examplesBuilder.AppendFormat("\t{0} {1} 1.2.3.4:6101\n", ZebraCommandConstants.CMD_PREFIX, CommandName);
            examplesBuilder.Append("List all zpl files on the E drive on a printer\n");
            examplesBuilder.AppendFormat("\t{0} {1} 1.2.3.4 E:*.ZPL\n", ZebraCommandConstants.CMD_PREFIX, CommandName);
            examplesBuilder.Append("List all zpl files on the E drive on a printer via ZDesigner Driver\n");
            examplesBuilder.AppendFormat("\t{0} {1} \"ZDesigner QLn320\" E:*.ZPL --{2}\n", CMD_PREFIX, CommandName, DRIVER_OPTION.LongName);
            examplesBuilder.Append("List all zpl files on the E drive on a printer outputing as JSON\n");
            examplesBuilder.AppendFormat("\t{0} {1} 1.2.3.4 E:*.ZPL --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, JSON_OPTION.LongName);
            examplesBuilder.Append("List all zpl files on the E drive on a printer via Driverless USB\n");
            examplesBuilder.AppendFormat("\t{0} {1} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" E:*.ZPL\n", ZebraCommandConstants.CMD_PREFIX, CommandName);
            examplesBuilder.Append("List all zpl files on the E drive on a printer via Bluetooth using verbose mode\n");
            examplesBuilder.AppendFormat("\t{0} {1} BT:11:22:33:44:55:66 E:*.ZPL --{2}", ZebraCommandConstants.CMD_PREFIX, CommandName,
                VERBOSE_OPTION.LongName);
            return examplesBuilder.ToString();
        }
    }
}

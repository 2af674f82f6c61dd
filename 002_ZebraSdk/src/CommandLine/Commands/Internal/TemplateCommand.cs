/*
 * Merges a ZPL or CPCL template with data from an XML or CSV file and writes the result to a file
 * or to standard output. Run first checks that both files exist, then dispatches on the XML or CSV
 * flag to DoXmlTemplate or DoCsvTemplate. Each of these opens the data file, gets the output
 * stream from GetOutputStream, and passes the data, template path and stream to XmlPrinter or
 * CsvPrinter. No connection options are registered, and only a saved output file is disposed
 * afterwards.
 */
using System;
using System.IO;
using Zebra.Sdk.CommandLine;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /// <summary>
    /// TemplateCommand will process a template given an XML or CSV data file, and output it to a given file or stdout.
    /// </summary>
    internal class TemplateCommand : Command
    {
        private static Option SAVE_OPTION = new Option("s", "save", "Save output to file")
            .AddArg("filePath", true);

        private static Option XML_OPTION = new Option("x", "xml", "XML print");

        private static Option CSV_OPTION = new Option("c", "csv", "CSV print");

        /// <summary>
        /// The data file comes first (index 0) and the template second (index 1), matching the
        /// usage line.
        /// </summary>
        private static int TEMPLATE_ARG_INDEX = 1;

        private static int XML_CSV_FILE_INDEX = 0;

        public TemplateCommand() : base()
        {
            AddOptions(SAVE_OPTION, XML_OPTION, CSV_OPTION);
            // The two format flags share a group; Run still tests XML before CSV and rejects the
            // call when neither flag is present.
            groups.Add(new OptionGroup().CreateGroup(XML_OPTION, CSV_OPTION));
        }

        public override string CommandName
        {
            get { return "template"; }
        }

        public override string Description
        {
            get { return "Fill in a zpl/cpcl template file with xml or csv."; }
        }

        public override void Run(ParsedArguments opts)
        {
            // Runs before the format flag is examined, so missing files are reported even when
            // neither flag was given.
            CheckFilesExist(opts.GetArg(XML_CSV_FILE_INDEX), opts.GetArg(TEMPLATE_ARG_INDEX));

            if (opts.ContainsOption(XML_OPTION))
            {
                VerbosePrint("Processing as XML.");
                DoXmlTemplate(opts);
            }
            else if (opts.ContainsOption(CSV_OPTION))
            {
                VerbosePrint("Processing as CSV.");
                DoCsvTemplate(opts);
            }
            else
            {
                throw new ArgumentException("Must specify either --" + XML_OPTION.LongName + " or --" + CSV_OPTION.LongName);
            }
        }

        private void DoCsvTemplate(ParsedArguments opts)
        {
            Stream stream = null;
            try
            {
                // The data file is opened before the output stream, so a data file that cannot be
                // opened throws before any save file is created or truncated.
                using (FileStream source = new FileStream(opts.GetArg(XML_CSV_FILE_INDEX), FileMode.Open, FileAccess.Read))
                {
                    stream = GetOutputStream(opts);
                    CsvPrinter.Print(source, opts.GetArg(TEMPLATE_ARG_INDEX), "1", stream);
                }
            }
            finally
            {
                // Only a file target is disposed, and the standard output stream is left open.
                // This finally runs after the using block has already closed the data file.
                if (stream is FileStream)
                {
                    stream.Dispose();
                }
            }
        }

        /// <summary>
        /// Same flow as DoCsvTemplate, with XmlPrinter reading the data file.
        /// </summary>
        private void DoXmlTemplate(ParsedArguments opts)
        {
            Stream stream = null;
            try
            {
                using (FileStream source = new FileStream(opts.GetArg(XML_CSV_FILE_INDEX), FileMode.Open, FileAccess.Read))
                {
                    stream = GetOutputStream(opts);
                    XmlPrinter.Print(source, opts.GetArg(TEMPLATE_ARG_INDEX), "1", stream);
                }
            }
            finally
            {
                if (stream is FileStream)
                {
                    stream.Dispose();
                }
            }
        }

        private void CheckFilesExist(string xmlCsvPath, string templatePath)
        {
            // FileInfo.Exists is false for both missing paths and directories, so either case
            // produces the same error.
            FileInfo f1 = new FileInfo(xmlCsvPath);
            FileInfo f2 = new FileInfo(templatePath);
            VerbosePrint("Checking valid file paths...");
            if (!f1.Exists || !f2.Exists)
            {
                throw new ArgumentException("Must specify a valid data and template file.");
            }
            VerbosePrint("Valid.");
        }

        private Stream GetOutputStream(ParsedArguments opts)
        {
            if (opts.ContainsOption(SAVE_OPTION))
            {
                String filePath = opts.GetOptionArgument(SAVE_OPTION);
                VerbosePrint("Printing processed template to " + filePath);
                // FileMode.Create overwrites an existing file, emptying it before the merged
                // output is written.
                return new FileStream(filePath, FileMode.Create);
            }

            VerbosePrint("Printing processed template to standard output.");
            // Used whenever the save option is absent.
            return Console.OpenStandardOutput();
        }

        protected override CommandRange ExpectedArgRange
        {
            get { return ZebraCommandConstants.TWO_ARG_RANGE; }
        }

        public override string HelpMessage
        {
            get { return GetDefaultHelpWithCustomUsage($"usage: {ZebraCommandConstants.CMD_PREFIX} {CommandName} <csvOrXmlFile> <templateFile> [<options>]\n"); }
        }

        public override string GetExamples()
        {
            var builder = new System.Text.StringBuilder();
            builder.Append("Process zpl template with XML data, outputting to command line\n");
            builder.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} /path/to/data.xml /path/to/template.zpl --{XML_OPTION.LongName}\n");
            builder.Append("Process zpl template with CSV data, saving to file\n");
            builder.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} /path/to/data.csv /path/to/template.zpl --{SAVE_OPTION.LongName} /path/to/save.zpl --{CSV_OPTION.LongName}");
            return builder.ToString();
        }
    }
}

/*
 * Fills a template file with data from an XML or CSV file and writes the result to a file or to
 * standard output. Run first checks that both positional files exist, then picks XML or CSV
 * processing from whichever option is present. Each path opens the data file, gets an output
 * stream from GetOutputStream and passes the data stream, template path and output to the matching
 * printer helper. The output is disposed afterwards only when it is a file.
 */
using System;
using System.IO;

using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /// <summary>
    /// Command for filling a zpl or cpcl template file with xml or csv data.
    /// </summary>
    internal class TemplateCommand : Command
    {
        private static Option SAVE_OPTION = new Option("s", "save", "Save output to file")
                    .AddArg("filePath", true);
        private static Option XML_OPTION = new Option("x", "xml", "XML print");
        private static Option CSV_OPTION = new Option("c", "csv", "CSV print");

        /// <summary>
        /// The data file is the first positional argument and the template is the second, matching
        /// the order in the usage string.
        /// </summary>
        private static int TEMPLATE_ARG_INDEX = 1;
        private static int XML_CSV_FILE_INDEX = 0;

        public TemplateCommand() : base()
        {
            AddOptions(SAVE_OPTION, XML_OPTION, CSV_OPTION);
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
            // The file check runs before the option check, so missing files are reported even when
            // neither --xml nor --csv was given.
            CheckFilesExist(opts.GetArg(XML_CSV_FILE_INDEX), opts.GetArg(TEMPLATE_ARG_INDEX));

            // If both options were present, XML would take this branch and CSV would be ignored.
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
                // Reached when neither format option was given; the message is built from the
                // options' long names.
                throw new ArgumentException("Must specify either --" + XML_OPTION.LongName + " or --" + CSV_OPTION.LongName);
            }
        }

        private void DoCsvTemplate(ParsedArguments opts)
        {
            // The output is declared outside the try block so that finally can reach it; it stays
            // null if opening the data file throws.
            Stream output = null;
            try
            {
                using (FileStream fileStream = new FileStream(opts.GetArg(XML_CSV_FILE_INDEX), FileMode.Open, FileAccess.Read))
                {
                    // The output is opened only after the data file has opened, so an unreadable
                    // data file fails before any save file is created or truncated.
                    output = GetOutputStream(opts);
                    CsvPrinter.Print(fileStream, opts.GetArg(TEMPLATE_ARG_INDEX), "1", output);
                }
            }
            finally
            {
                // Only a FileStream is disposed, so standard output stays open; a null output
                // fails the type test and is skipped.
                if (output is FileStream)
                {
                    output.Dispose();
                }
            }
        }

        private void DoXmlTemplate(ParsedArguments opts)
        {
            Stream output = null;
            try
            {
                using (FileStream fileStream = new FileStream(opts.GetArg(XML_CSV_FILE_INDEX), FileMode.Open, FileAccess.Read))
                {
                    output = GetOutputStream(opts);
                    XmlPrinter.Print(fileStream, opts.GetArg(TEMPLATE_ARG_INDEX), "1", output);
                }
            }
            finally
            {
                if (output is FileStream)
                {
                    output.Dispose();
                }
            }
        }

        /// <summary>
        /// Both paths are checked together and reported with one message; FileInfo.Exists is also
        /// false for a directory.
        /// </summary>
        private void CheckFilesExist(String xmlCsvPath, String templatePath)
        {
            FileInfo xmlCsvFile = new FileInfo(xmlCsvPath);
            FileInfo templateFile = new FileInfo(templatePath);

            VerbosePrint("Checking valid file paths...");
            if ((!xmlCsvFile.Exists) || (!templateFile.Exists))
            {
                throw new ArgumentException("Must specify a valid data and template file.");
            }
            VerbosePrint("Valid.");
        }

        private Stream GetOutputStream(ParsedArguments opts)
        {
            if (opts.ContainsOption(SAVE_OPTION))
            {
                String outputFile = opts.GetOptionArgument(SAVE_OPTION);
                VerbosePrint("Printing processed template to " + outputFile);
                // FileMode.Create overwrites an existing file at that path.
                return new FileStream(outputFile, FileMode.Create);
            }
            else
            {
                VerbosePrint("Printing processed template to standard output.");
                return System.Console.OpenStandardOutput();
            }
        }


        /// <summary>
        /// The positional-argument count this command accepts comes from a shared constant.
        /// </summary>
        protected override Range ExpectedArgRange
        {
            get { return ZebraCommandConstants.TWO_ARG_RANGE; }
        }

        public override String HelpMessage
        {
            get { return GetDefaultHelpWithCustomUsage("usage: " +
                    ZebraCommandConstants.CMD_PREFIX + " " + CommandName +
                    " <csvOrXmlFile> <templateFile> [<options>]\n"); }
        }


        /// <summary>
        /// Builds two sample command lines from the live option and command names, so they stay in
        /// step if those names change.
        /// </summary>
        public override String GetExamples()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("Process zpl template with XML data, outputting to command line\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName +
                    " /path/to/data.xml /path/to/template.zpl --" + XML_OPTION.LongName);
            sb.Append("\nProcess zpl template with CSV data, saving to file\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName +
                    " /path/to/data.csv /path/to/template.zpl --" + SAVE_OPTION.LongName +
                    " /path/to/save.zpl --" + CSV_OPTION.LongName);
            return sb.ToString();
        }
    }
}

/*
 * Implements the print command, which merges XML or CSV data with an optional template and sends
 * the result to a printer through XmlPrinter or CsvPrinter. Run gathers the input stream, the
 * template path, the quantity and an output stream, then picks the printer class from the --xml or
 * --csv flag. Input comes from the second argument when one is given: it is read as a file path
 * when such a file exists and as literal text otherwise. With only the printer argument, input
 * comes from standard input. Output goes either to the --save file or to an in-memory buffer that
 * the finally block writes to the console.
 */
using System;
using System.IO;
using System.Text;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.CommandLine.Internal.Annotations;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;
using static Zebra.Sdk.CommandLine.Internal.ZebraCommandConstants;
using OptionGroup = Zebra.Sdk.CommandLine.Internal.OptionGroup;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /// <summary>
    /// Provides the PRINT command to the command line tool.
    /// </summary>
    [Command("print")]
    internal class PrintCommand : Command
	{
		/********************************/
		/* Local constants              */
		/********************************/
		private static readonly Option TEMPLATE_FILE = new Option("t", "template", "Template File").AddArg("filePath", true);
		private static readonly Option SAVE_OPTION = new Option("s", "save", "Save output to file").AddArg("filePath", true);
		private static readonly Option QUANTITY_OPTION = new Option("q", "quantity", "Label Quantity").AddArg("num", true);
		private static readonly Option XML_OPTION = new Option("x", "xml", "XML print");
		private static readonly Option CSV_OPTION = new Option("c", "csv", "CSV print");
		private static readonly int CONNECTION_ARG_INDEX = 0;
		private static readonly int PRINT_ARG_INDEX = 1;
		/// <summary>
		/// Allows one or two positional arguments: the printer alone, with the data read from
		/// standard input, or the printer plus a file path or literal data.
		/// </summary>
		private static readonly CommandRange ARG_RANGE = new CommandRange(1, 2);

		/********************************/
		/* Constructors                 */
		/********************************/
		public PrintCommand() : base()
		{
			options.Add(TEMPLATE_FILE);
			options.Add(SAVE_OPTION);
			options.Add(QUANTITY_OPTION);
			options.Add(XML_OPTION);
			options.Add(CSV_OPTION);
			options.Add(ZebraCommandConstants.TCP_OPTION);
			options.Add(ZebraCommandConstants.DRIVER_OPTION);
			options.Add(ZebraCommandConstants.USB_OPTION);
			options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);

			groups.Add(new OptionGroup().CreateGroup(XML_OPTION, CSV_OPTION));
			groups.Add(TCP_USB_GROUP);
		}

		/// <inheritdoc/>
		public override string CommandName => "print";

		/// <inheritdoc/>
		public override string Description => "Print XML or CSV files.";

		/// <inheritdoc/>
		public override void Run(ParsedArguments opts)
		{
			// Both streams are declared outside the try so the finally block can dispose them, and
			// write out a buffered result, even when printing throws.
			Stream inputSource = null;
			Stream result = null;

			try
			{
				inputSource = GetInputSource(opts);
				string templateFile = GetTemplateFile(opts);
				// The quantity stays a string and is null when the option is absent. The printer
				// classes receive it unparsed, so a value such as "abc" is not rejected here.
				string quantity = opts.ContainsOption(QUANTITY_OPTION) ? opts.GetOptionArgument(QUANTITY_OPTION) : null;
				// With --save, the generated output goes to that file, which FileMode.Create
				// creates or truncates. Without it, the output is collected in memory so it can be
				// shown on the console.
				result = opts.ContainsOption(SAVE_OPTION) ? new FileStream(opts.GetOptionArgument(SAVE_OPTION), FileMode.Create) : new MemoryStream();

				// XML is checked first, so if both flags get this far, XML wins. If neither flag
				// is given, an ArgumentException is thrown after both streams are already open,
				// and the finally block still cleans them up.
				if (opts.ContainsOption(XML_OPTION))
				{
					VerbosePrint("Xml Print...");
					XmlPrinter.Print(GetConnectionFromArgs(opts, opts.GetArg(CONNECTION_ARG_INDEX)), inputSource, templateFile, quantity, result, isVerbose);
				}
				else if (opts.ContainsOption(CSV_OPTION))
				{
					VerbosePrint("Csv Print...");
					CsvPrinter.Print(GetConnectionFromArgs(opts, opts.GetArg(CONNECTION_ARG_INDEX)), inputSource, templateFile, quantity, result, isVerbose);
				}
				else
				{
					throw new ArgumentException("Either --xml or --csv option must be specified");
				}
			}
			finally 
			{
				if (result != null)
				{
					// A file result only needs to be disposed. A memory result is decoded as UTF-8
					// and written to the console before disposal. This also happens when printing
					// has failed, so any partial output is still shown.
					switch(result)
					{
						case FileStream:
							result.Dispose();
							break;
						case MemoryStream:
							result.Position = 0;
							Console.Write(Encoding.UTF8.GetString(((MemoryStream)result).ToArray()));
							result.Dispose();
							break;
						default:
							break;
					}
				}

                if (inputSource != null)
                {
					// Only the two stream kinds that GetInputSource can return are disposed here.
					switch (inputSource)
					{
                        case MemoryStream:
                        case FileStream:
                            inputSource.Dispose();
							break;
					}
				}
			}
		}

		private string GetTemplateFile(ParsedArguments opts)
		{
			String templateFile = null;

			if (opts.ContainsOption(TEMPLATE_FILE))
			{
				templateFile = opts.GetOptionArgument(TEMPLATE_FILE);
			}

			return templateFile;
		}

		/// <summary>
		/// Example: "hello,world" names no existing file, so its UTF-8 bytes become the input. An
		/// existing "/path/to/file.xml" is opened read-only instead.
		/// </summary>
		private Stream GetInputSource(ParsedArguments opts)
		{
			var possibleFileOrData = opts.GetArg(PRINT_ARG_INDEX);

			if (possibleFileOrData != null)
			{
				if (IsValidFile(possibleFileOrData))
				{
					VerbosePrint("Using file " + possibleFileOrData);
					return new FileStream(possibleFileOrData, FileMode.Open, FileAccess.Read);
				}
				else
				{
					// This notice is written to the console even when verbose mode is off.
					Console.WriteLine("Could not find file, interpreting second argument as data.");
					return new MemoryStream(Encoding.UTF8.GetBytes(possibleFileOrData));
				}
			}
			else
			{
				// Peek returns -1 when standard input holds nothing to read, such as an empty
				// redirect. That case is reported as an IOException instead of passing an empty
				// stream on to the printer.
				var dataInSystemIn = Console.In.Peek();

				if (dataInSystemIn == -1)
				{
					throw new IOException("No data to read from standard in.");
				}

				// Read through Console.In: its peek has already taken the first bytes off the raw input.
				return new MemoryStream(Encoding.UTF8.GetBytes(Console.In.ReadToEnd()));
			}
		}

		/// <summary>
		/// Any exception from FileInfo, such as one caused by characters that are not allowed in a
		/// path, counts as "not a file". Data strings of any form therefore fall through to the
		/// data branch in GetInputSource.
		/// </summary>
		private static bool IsValidFile(String filePath)
		{
			bool isValidFile = false;

			try
			{
				var fileInfo = new FileInfo(filePath);
				isValidFile = fileInfo.Exists;
			}
			catch
			{
                // Do nothing, assume not a valid file and let the caller take care of things.
            }

			return isValidFile;
		}

		/// <summary>
		/// Gets the expected range of arguments that can be provided with this command.
		/// </summary>
		protected override CommandRange ExpectedArgRange => ARG_RANGE;

		/// <summary>
		/// Gets the help message associated with this command.
		/// </summary>
		public override string HelpMessage => GetDefaultHelpWithCustomUsage($"usage: {CMD_PREFIX} {CommandName} <printer> <fileToPrint> [<options>]\n");

		/// <summary>
		/// Gets the examples to print out in the help text.
		/// </summary>
		/// <returns>The examples that should be put in the help text.</returns>
		public override string GetExamples()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("Print an XML file using a template file\n");
			sb.Append($"	{CMD_PREFIX} {CommandName} 1.2.3.4 /path/to/my/file.xml --{TEMPLATE_FILE.LongName} /path/to/template.zpl --{XML_OPTION.LongName}\n");
			sb.Append("Print a CSV file using a template file, and save generated output to file\n");
			sb.Append($"	{CMD_PREFIX} {CommandName} 1.2.3.4 /path/to/my/file.csv --{TEMPLATE_FILE.LongName} /path/to/template.zpl --{SAVE_OPTION.LongName} out.zpl --{CSV_OPTION.LongName}\n");
			sb.Append("Print 10 copies of a XML file\n");
			sb.Append($"	{CMD_PREFIX} {CommandName} 1.2.3.4 /path/to/file.xml --{TEMPLATE_FILE.LongName} template.zpl --{QUANTITY_OPTION.LongName} 10 --{XML_OPTION.LongName}\n");
			sb.Append("Print data using a sample template file [^XA^DFR:template.zpl^FO100,100^A0N,50,50^FN1^FS^FO100,200^A0N,50,50^FN2^FS^XZ]\n");
			sb.Append($"	{CMD_PREFIX} {CommandName} 1.2.3.4 \"hello,world\" --{TEMPLATE_FILE.LongName} template.zpl --{CSV_OPTION.LongName}\n");
			sb.Append("Print 2 copies of the data via ZDesigner Driver with verbose output\n");
			sb.Append($"	{CMD_PREFIX} {CommandName} \"ZDesigner QLn320\" \"hello,world\" --{TEMPLATE_FILE.LongName} template.zpl --{QUANTITY_OPTION.LongName} 2 --{DRIVER_OPTION.LongName} --{VERBOSE_OPTION.LongName} --{CSV_OPTION.LongName}\n");
			sb.Append("Print 2 copies of the data via Driverless USB with verbose output\n");
			sb.Append($"	{CMD_PREFIX} {CommandName} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" \"hello,world\" --{TEMPLATE_FILE.LongName} template.zpl --{QUANTITY_OPTION.LongName} 2 --{VERBOSE_OPTION.LongName} --{CSV_OPTION.LongName}\n");
			sb.Append("Print 2 copies of the data via Bluetooth with verbose output\n");
			sb.Append($"	{CMD_PREFIX} {CommandName} BT:11:22:33:44:55:66 \"hello,world\" --{TEMPLATE_FILE.LongName} template.zpl --{QUANTITY_OPTION.LongName} 2 --{VERBOSE_OPTION.LongName} --{CSV_OPTION.LongName}");

			return sb.ToString();
		}
	}
}

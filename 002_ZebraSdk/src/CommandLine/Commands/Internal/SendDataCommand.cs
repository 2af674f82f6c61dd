/*
 * Implements the send command, which passes raw data to a printer without any templating. Run
 * reads the second argument as a file path when such a file exists and as literal text otherwise.
 * When only the printer argument is given, it falls back to the raw standard input stream. In all
 * three cases PrinterUtil.SendContents receives the connection, the content and an encoding name,
 * which GetEncoding takes from --encoding or defaults to UTF-8.
 */
using System;
using System.IO;
using System.Text;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.CommandLine.Internal.Annotations;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Printer.Internal;
using Zebra.Sdk.Util.Internal;
using static Zebra.Sdk.CommandLine.Internal.ZebraCommandConstants;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /// <summary>
    /// Provides the SEND command to the command line tool.
    /// </summary>
    [Command("send")]
    internal class SendDataCommand : Command
    {
		/********************************/
		/* Local constants              */
		/********************************/
		private static Option ENCODING_OPTION = new Option("e", "encoding", "Sets the transfer encoding, defaults to UTF-8.").AddArg("type", true);
		/// <summary>
		/// With one argument, standard input is sent; with two, the given file or text is sent.
		/// </summary>
		private static CommandRange ARG_RANGE = new CommandRange(1, 2);
		/// <summary>
		/// The encoding is carried as a name string and handed to PrinterUtil unchanged; for
		/// example, "-e ASCII" passes "ASCII".
		/// </summary>
		private static String DEFAULT_ENCODING = "utf-8";
		private static int CONNECTION_ARG_INDEX = 0;
		private static int DATA_ARG_INDEX = 1;

		/********************************/
		/* Constructors                 */
		/********************************/
		public SendDataCommand() : base()
		{
			options.Add(ENCODING_OPTION);
			options.Add(ZebraCommandConstants.TCP_OPTION);
			options.Add(ZebraCommandConstants.DRIVER_OPTION);
			options.Add(ZebraCommandConstants.USB_OPTION);
			options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);

			groups.Add(TCP_USB_GROUP);
		}

		/// <inheritdoc/>
		public override string CommandName => "send";

		/// <inheritdoc/>
		public override string Description => "Sends data to the raw port on the printer.";

		/// <inheritdoc/>
		public override void Run(ParsedArguments opts)
		{
			String dataArg = opts.GetArg(DATA_ARG_INDEX);
			String connectionArg = opts.GetArg(CONNECTION_ARG_INDEX);
			var fileOrDataInput = dataArg;

			// Example: "~WC" is not an existing file, so the text itself is sent. An existing
			// "/path/to/my/file.txt" is streamed from disk instead.
			if (fileOrDataInput != null)
			{
				FileInfo fileInfo = new FileInfo(fileOrDataInput);

				if (fileInfo.Exists)
				{
					VerbosePrint("Sending data from file " + fileOrDataInput);
					// In both branches the encoding is looked up again at the point of sending, so
					// the --encoding value applies to file content and to literal text alike.
					PrinterUtil.SendContents(GetConnectionFromArgs(opts, connectionArg), new FileStream(fileOrDataInput, FileMode.Open, FileAccess.Read), GetEncoding(opts));
				}
				else
				{
					VerbosePrint("File not found, sending raw data");
					PrinterUtil.SendContents(GetConnectionFromArgs(opts, connectionArg), fileOrDataInput, GetEncoding(opts));
				}
			}
			else
			{
				VerbosePrint("Reading from system in");
				// Standard input is opened here as a raw byte stream, unlike print, which reads
				// standard input as text through Console.In. No check is made that any data is
				// waiting.
				PrinterUtil.SendContents(GetConnectionFromArgs(opts, connectionArg), System.Console.OpenStandardInput(), GetEncoding(opts));
			}
		}

		/// <summary>
		/// Returns the --encoding value when the option is present and "utf-8" otherwise. The value
		/// is not checked here.
		/// </summary>
		private String GetEncoding(ParsedArguments commandLineArguments)
		{
			if (!commandLineArguments.ContainsOption(ENCODING_OPTION))
			{
				return DEFAULT_ENCODING;
			}

			return commandLineArguments.GetOptionArgument(ENCODING_OPTION);
		}

		/// <summary>
		/// Gets the expected range of arguments that can be provided with this command.
		/// </summary>
		protected override CommandRange ExpectedArgRange => ARG_RANGE;

		/// <summary>
		/// Gets the help message associated with this command.
		/// </summary>
		public override string HelpMessage => GetDefaultHelpWithCustomUsage($"usage: {CMD_PREFIX} {CommandName} <printer> <data/file> [<options>]\n");

		/// <summary>
		/// Gets the examples to print out in the help text.
		/// </summary>
		/// <returns>The examples that should be put in the help text.</returns>
		public override string GetExamples()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("Send a ~WC to a printer\n");
			// The examples show a literal command, a file with a non-default encoding, and one
			// example for each connection option.
			sb.Append($"	{CMD_PREFIX} {CommandName} 1.2.3.4 ~WC\n");
			sb.Append("Send data to a printer from a file as ASCII.\n");
			sb.Append($"	{CMD_PREFIX} {CommandName} 1.2.3.4 /path/to/my/file.txt -e ASCII\n");
			sb.Append("Send data to a printer via ZDesigner Driver\n");
			sb.Append($"	{CMD_PREFIX} {CommandName} \"ZDesigner QLn320\" /path/to/my/file.txt --{DRIVER_OPTION.LongName}\n");
			sb.Append("Send data to a printer via port 9100 using verbose mode\n");
			sb.Append($"	{CMD_PREFIX} {CommandName} 1.2.3.4 /path/to/my/file.txt --{TCP_OPTION.LongName} --{VERBOSE_OPTION.LongName}\n");
			sb.Append("Send data to a printer via Driverless USB\n");
			sb.Append($"	{CMD_PREFIX} {CommandName} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" /path/to/my/file.txt\n");
			sb.Append("Send data to a printer via Bluetooth\n");
			sb.Append($"	{CMD_PREFIX} {CommandName} BT:11:22:33:44:55:66 /path/to/my/file.txt");

			return sb.ToString();
		}
	}
}

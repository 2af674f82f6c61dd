/*
 * Implements the reset command, which resets either the whole printer or only its network settings
 * over the connection named by the first argument. The constructor registers the printer and
 * network flags as one option group, alongside the shared connection options. Run builds the
 * connection first, then calls PrinterUtil.ResetPrinter or PrinterUtil.ResetNetwork depending on
 * which flag is present.
 */
using System;
using System.Text;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.CommandLine.Internal.Annotations;
using Zebra.Sdk.CommandLine.Printers.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Printer.Internal;
using Zebra.Sdk.Util.Internal;
using static Zebra.Sdk.CommandLine.Internal.ZebraCommandConstants;
using OptionGroup = Zebra.Sdk.CommandLine.Internal.OptionGroup;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /// <summary>
    /// Provides the RESET command to the command line tool.
    /// </summary>
    [Command("reset")]
    internal class ResetCommand : Command
    {
		/********************************/
		/* Local constants              */
		/********************************/
		private static Option PRINTER_OPTION = new Option("p", "printer", "Reset the printer");
		private static Option NETWORK_OPTION = new Option("n", "network", "Reset the network");
		/// <summary>
		/// The only positional argument is the printer connection string.
		/// </summary>
		private static int CONNECTION_ARG_INDEX = 0;

		/********************************/
		/* Constructors                 */
		/********************************/
		public ResetCommand() : base()
		{
			options.Add(PRINTER_OPTION);
			options.Add(NETWORK_OPTION);
			options.Add(ZebraCommandConstants.TCP_OPTION);
			options.Add(ZebraCommandConstants.DRIVER_OPTION);
			options.Add(ZebraCommandConstants.USB_OPTION);
			options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);

			groups.Add(new OptionGroup().CreateGroup(PRINTER_OPTION, NETWORK_OPTION));
			groups.Add(TCP_USB_GROUP);
		}

		/// <inheritdoc/>
		public override string CommandName => "reset";

		/// <inheritdoc/>
		public override string Description => "Resets a printer.";

		/// <inheritdoc/>
		public override void Run(ParsedArguments opts)
		{
			String connectionArg = opts.GetArg(CONNECTION_ARG_INDEX);
			// The connection is created before the flags are examined. It is therefore built even
			// when neither flag is given and nothing is reset.
			var connection = GetConnectionFromArgs(opts, connectionArg);

			// The printer reset is checked first, so if both flags get this far, only the printer
			// is reset and the network is left alone.
			if (opts.ContainsOption(PRINTER_OPTION))
			{
				VerbosePrint("Resetting printer " + connectionArg);
				PrinterUtil.ResetPrinter(connection);
			}
			else if (opts.ContainsOption(NETWORK_OPTION))
			{
				VerbosePrint("Resetting network on " + connectionArg);
				PrinterUtil.ResetNetwork(connection);
			}
			else
			{
				// With no flag, the command prints a hint and returns normally instead of
				// throwing, unlike print's missing-format case.
				VerbosePrint("No option specified.");
				Console.WriteLine("Please specify printer or network reset.");
			}
		}

		/// <summary>
		/// Gets the expected range of arguments that can be provided with this command.
		/// </summary>
		protected override CommandRange ExpectedArgRange => ONE_ARG_RANGE;

		/// <summary>
		/// Gets the help message associated with this command.
		/// </summary>
		public override string HelpMessage => GetDefaultHelpWithCustomUsage($"usage: {CMD_PREFIX} {CommandName} <printer> [<options>]\n");

		/// <summary>
		/// Gets the examples to print out in the help text.
		/// </summary>
		/// <returns>The examples that should be put in the help text.</returns>
		public override string GetExamples()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("Reset a printer:\n");
			// Each example is a description line followed by a tab-indented command line. The last
			// one has no trailing newline.
			sb.Append($"	{CMD_PREFIX} {CommandName} 1.2.3.4 --{PRINTER_OPTION.LongName}\n");
			sb.Append("Reset the network on a printer\n");
			sb.Append($"	{CMD_PREFIX} {CommandName} 1.2.3.4 --{NETWORK_OPTION.LongName}\n");
			sb.Append("Reset a printer via ZDesigner Driver with verbose mode\n");
			sb.Append($"	{CMD_PREFIX} {CommandName} \"ZDesigner QLn320\" --{PRINTER_OPTION.LongName} --{DRIVER_OPTION.LongName} --{VERBOSE_OPTION.LongName}\n");
			sb.Append("Reset a printer via Driverless USB\n");
			sb.Append($"	{CMD_PREFIX} {CommandName} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" --{PRINTER_OPTION.LongName}\n");
			sb.Append("Reset a printer via Bluetooth\n");
			sb.Append($"	{CMD_PREFIX} {CommandName} BT:11:22:33:44:55:66 --{PRINTER_OPTION.LongName}");

			return sb.ToString();
		}
	}
}

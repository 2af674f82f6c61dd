/*
 * Implements the loadprofile command. It turns the delete flags into a file deletion mode, reads
 * the printer connection argument and the profile path by position, and hands both to
 * PrinterUtil.LoadProfile along with the verbose flag. The constructor registers the command's own
 * three delete options and the shared TCP, driver, USB and Bluetooth connection options before any
 * parsing takes place. The help and example text is built from the same option objects, so
 * changing a long name also changes what the help prints.
 */
using System;
using System.Text;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.CommandLine.Internal.Annotations;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Printer.Internal;
using Zebra.Sdk.Util.Internal;
using static Zebra.Sdk.CommandLine.Internal.ZebraCommandConstants;
using OptionGroup = Zebra.Sdk.CommandLine.Internal.OptionGroup;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /// <summary>
    /// Provides the LOAD PROFILE command to the command line tool.
    /// </summary>
    [Command("loadprofile")]
    internal class LoadProfileCommand : Command
    {
		/********************************/
		/* Local constants              */
		/********************************/
		private static Option DELETE_ALL_OPTION = new Option("a", "dAll", "Delete all files from printer before loading profile");
		private static Option DELETE_CLONABLE_OPTION = new Option("c", "dClone", "Delete clonable files form the printer before loading the profile");
		private static Option DELETE_NONE_OPTION = new Option("n", "dNone", "Delete no files");
		/// <summary>
		/// These are the positional argument slots: index 0 holds the printer connection string and
		/// index 1 holds the profile file, matching the usage line "&lt;printer&gt;
		/// &lt;profileFile&gt;".
		/// </summary>
		private static int CONNECTION_ARG_INDEX = 0;
		private static int PROFILE_PATH_INDEX = 1;

		/********************************/
		/* Constructors                 */
		/********************************/
		public LoadProfileCommand()
		{
			options.Add(DELETE_ALL_OPTION);
			options.Add(DELETE_CLONABLE_OPTION);
			options.Add(DELETE_NONE_OPTION);
			options.Add(ZebraCommandConstants.TCP_OPTION);
			options.Add(ZebraCommandConstants.DRIVER_OPTION);
			options.Add(ZebraCommandConstants.USB_OPTION);
			options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);

			// Registers the three delete options as a single group. Run still checks them in a
			// fixed order, whatever the group allows.
			groups.Add(new OptionGroup().CreateGroup(DELETE_ALL_OPTION, DELETE_CLONABLE_OPTION, DELETE_NONE_OPTION));
			groups.Add(TCP_USB_GROUP);
		}

		/// <inheritdoc/>
		public override string CommandName => "loadprofile";

		/// <inheritdoc/>
		public override string Description => "Loads profile onto printer.";

		/// <inheritdoc/>
		public override void Run(ParsedArguments opts)
		{
			FileDeletionOption fileDeletionOption;

			// The order is all, then clonable, then none, so if both -a and -c reach this point,
			// all files are deleted. Passing -n and passing no delete option both fall to the last
			// branch and keep the current files.
			if (opts.ContainsOption(DELETE_ALL_OPTION))
			{
				VerbosePrint("Loading profile, deleting all current files");
				fileDeletionOption = FileDeletionOption.DELETE_ALL;
			}
			else if (opts.ContainsOption(DELETE_CLONABLE_OPTION))
			{
				VerbosePrint("Loading profile, deleting clonable files");
				fileDeletionOption = FileDeletionOption.DELETE_CLONABLE;
			}
			else
			{
				VerbosePrint("Loading profile, keeping all current files");
				fileDeletionOption = FileDeletionOption.DELETE_NONE;
			}

			// The profile path is passed on as given; this command does not check whether the file
			// exists.
			string filePath = opts.GetArg(PROFILE_PATH_INDEX);
			VerbosePrint("Reading profile file " + filePath);

			String arg = opts.GetArg(CONNECTION_ARG_INDEX);
			VerbosePrint("Loading profile onto printer at " + arg);

			// The connection is built from the parsed options and the first argument only at this
			// point, just before the load. The chosen deletion mode and the verbose flag are
			// passed through unchanged.
			PrinterUtil.LoadProfile(GetConnectionFromArgs(opts, arg), filePath, fileDeletionOption, isVerbose);

			VerbosePrint("Finished loading profile");
		}

		/// <summary>
		/// Gets the expected range of arguments that can be provided with this command.
		/// </summary>
		protected override CommandRange ExpectedArgRange => TWO_ARG_RANGE;

		/// <summary>
		/// Gets the help message associated with this command.
		/// </summary>
		public override string HelpMessage => GetDefaultHelpWithCustomUsage($"usage: {CMD_PREFIX} {CommandName} <printer> <profileFile> [<options>]");

		/// <summary>
		/// Gets the examples to print out in the help text.
		/// </summary>
		/// <returns>The examples that should be put in the help text.</returns>
		public override String GetExamples()
		{
			// Each example is a description line followed by a tab-indented command line. The last
			// one has no trailing newline.
			StringBuilder sb = new StringBuilder();

			sb.Append("Load profile onto a printer, keeping all current files\n");
			sb.Append($"	{CMD_PREFIX} {CommandName} 1.2.3.4 profile.zprofile --{DELETE_NONE_OPTION.LongName}\n");
			sb.Append("Load profile onto a printer over port 9100, deleting clonable files\n");
			sb.Append($"	{CMD_PREFIX} {CommandName} 1.2.3.4 profile.zprofile --{DELETE_CLONABLE_OPTION.LongName}\n");
			sb.Append("Load profile onto a printer via ZDesigner Driver, deleting all files using verbose mode\n");
			sb.Append($"	{CMD_PREFIX} {CommandName} \"ZDesigner QLn320\" profile.zprofile --{DELETE_ALL_OPTION.LongName} --{DRIVER_OPTION.LongName} --{VERBOSE_OPTION.LongName}\n");
			sb.Append("Load profile onto a printer via Driverless USB, deleting all files\n");
			sb.Append($"	{CMD_PREFIX} {CommandName} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" profile.zprofile --{DELETE_ALL_OPTION.LongName}\n");
			sb.Append("Load profile onto a printer via Bluetooth, deleting all files\n");
			sb.Append($"	{CMD_PREFIX} {CommandName} BT:11:22:33:44:55:66 profile.zprofile --{DELETE_ALL_OPTION.LongName}");

			return sb.ToString();
		}
	}
}

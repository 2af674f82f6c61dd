using System;
using System.Text;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /// <summary>
    /// Loads a settings profile onto a printer, choosing whether to delete all files, only clonable
    /// files, or none before loading.
    /// </summary>
    internal class LoadProfileCommand : Command
    {
        /// <summary>
        /// Option for specifying deletion of all files
        /// </summary>
        private static Option DELETE_ALL_OPTION = new Option("a", "dAll", "Delete all files from printer before loading profile");

        /// <summary>
        /// Option for specifying deletion of clonable files
        /// </summary>
        private static Option DELETE_CLONABLE_OPTION = new Option("c", "dClone", "Delete clonable files form the printer before loading the profile");

        /// <summary>
        /// Option for specifying deletion of no files
        /// </summary>
        private static Option DELETE_NONE_OPTION = new Option("n", "dNone", "Delete no files");

        /// <summary>
        /// Index of connection argument
        /// </summary>
        private static int CONNECTION_ARG_INDEX = 0;

        /// <summary>
        /// Index of file argument
        /// </summary>
        private static int PROFILE_PATH_INDEX = 1;

        /// <summary>
        /// Constructor.
        /// </summary>
        public LoadProfileCommand()
        {
            // Add Deletion options            
            options.Add(DELETE_ALL_OPTION);
            // The three deletion options sit in one group with each other; with none given, Run
            // falls back to keeping all files.
            options.Add(DELETE_CLONABLE_OPTION);
            options.Add(DELETE_NONE_OPTION);

            // Add TCP option
            options.Add(ZebraCommandConstants.TCP_OPTION);

            // Add Driver option
            options.Add(ZebraCommandConstants.DRIVER_OPTION);

            // Add Usb Option
            options.Add(ZebraCommandConstants.USB_OPTION);

            // Add Bluetooth option
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);

            // Add Deletion options group 
            groups.Add(new OptionGroup().CreateGroup(new Option[] { DELETE_ALL_OPTION, DELETE_CLONABLE_OPTION, DELETE_NONE_OPTION }));

            // Add TCP USB Group
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        /// <summary>
        /// <see cref="Zebra.Sdk.CommandLine.Internal.Command.CommandName"/>
        /// </summary>
        public override string CommandName
        {
            get
            {
                return "loadprofile";
            }
        }

        /// <summary>
        /// <see cref="Zebra.Sdk.CommandLine.Internal.Command.Description"/>
        /// </summary>
        public override string Description
        {
            get
            {
                return "Loads profile onto printer.";
            }
        }

        /// <summary>
        /// <see cref="Zebra.Sdk.CommandLine.Internal.Command.Run"/>.
        /// </summary>
        public override void Run(ParsedArguments opts)
        {
            // The checks run from most to least destructive, so if more than one option ever got
            // through, delete-all would win over delete-clonable.
            FileDeletionOption option;
            // Check to see which options were supplied. if more than one is supplied then the all options will have been used by over riders. We need to drop down to give the correct option.
            if (opts.ContainsOption(DELETE_ALL_OPTION))
            {
                VerbosePrint("Loading profile, deleting all current files");
                option = FileDeletionOption.DeleteAll;
            }
            else if (opts.ContainsOption(DELETE_CLONABLE_OPTION))
            {
                VerbosePrint("Loading profile, deleting clonable files");
                option = FileDeletionOption.DeleteClonableFiles;
            }
            else
            {
                VerbosePrint("Loading profile, keeping all current files");
                // Reached both for --dNone and when no deletion option is given, so keeping files
                // is the default.
                option = FileDeletionOption.DeleteNoFiles;
            }

            // Read from printer profile file
            string file = opts.GetArg(PROFILE_PATH_INDEX);
            VerbosePrint("Reading profile file " + file);
            // The connection is the first argument and the profile path the second, matching the
            // usage line.
            string connectionString = opts.GetArg(CONNECTION_ARG_INDEX);
            VerbosePrint("Loading profile onto printer at " + connectionString);
            // The profile path is passed as given; reading and applying it happen inside the
            // loader, together with the chosen deletion policy.
            PrinterUtil.LoadProfile(GetConnectionFromArgs(opts, connectionString), file, option, this.isVerbose);
            VerbosePrint("Finished loading profile");
        }
        /// <summary>
        /// <see cref="Zebra.Sdk.Command.Line.Commands.Internal.Command.ExpectedArgRange"/>
        /// </summary>
        protected override Range ExpectedArgRange
        {
            get
            {
                // Both the printer and the profile file are required, so exactly two arguments are
                // expected.
                return ZebraCommandConstants.TWO_ARG_RANGE;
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
                    " <printer> <profileFile> [<options>]");
            }
        }

        /// <summary>
        /// <see cref="Zebra.Sdk.Command.Line.Commands.Internal.Command.GetExamples"/>
        /// </summary>
        public override string GetExamples()
        {
            StringBuilder examples = new StringBuilder();
            examples.Append("Load profile onto a printer, keeping all current files\n");
            examples.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " 1.2.3.4 profile.zprofile --" + DELETE_NONE_OPTION.LongName + "\n");
            examples.Append("Load profile onto a printer over port 9100, deleting clonable files\n");
            examples.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " 1.2.3.4 profile.zprofile --" + DELETE_CLONABLE_OPTION.LongName + "\n");
            examples.Append("Load profile onto a printer via ZDesigner Driver, deleting all files using verbose mode\n");
            examples.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " \"ZDesigner QLn320\" profile.zprofile --" + DELETE_ALL_OPTION.LongName + " --" + ZebraCommandConstants.DRIVER_OPTION.LongName + " --" + ZebraCommandConstants.VERBOSE_OPTION.LongName + "\n");
            examples.Append("Load profile onto a printer via Driverless USB, deleting all files\n");
            examples.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" profile.zprofile --" + DELETE_ALL_OPTION.LongName + "\n");
            examples.Append("Load profile onto a printer via Bluetooth, deleting all files\n");
            examples.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " BT:11:22:33:44:55:66 profile.zprofile --" + DELETE_ALL_OPTION.LongName);
            return examples.ToString();
        }
    }
}

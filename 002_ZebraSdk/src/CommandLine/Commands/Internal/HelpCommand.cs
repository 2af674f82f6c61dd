/*
 * Prints help text for a single command or, when no command is given, the top-level help. The
 * ParsedArguments override of Run does nothing; the work is in the overload that takes a Command,
 * which writes the command's description wrapped at 77 columns, its options help with each line
 * indented, and its examples.
 */
using System;
using System.Text;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Util.Internal;
using static Zebra.Sdk.CommandLine.Internal.ZebraCommandConstants;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    internal class HelpCommand : Command
    {
        public override string CommandName
        {
            get { return "help"; }
        }
        public override string Description
        {
            get { return "Get information about other commands."; }
        }
        public override string HelpMessage
        {
            get
            {
                return GetDefaultHelpWithCustomUsage(string.Format("usage: {0} {1} <command>\n", CMD_PREFIX,
               CommandName));
            }
        }
        /// <summary>
        /// One argument, the name of the command whose help is wanted.
        /// </summary>
        protected override CommandRange ExpectedArgRange
        {
            get { return ONE_ARG_RANGE; }
        }
        public override string GetExamples()
        {
            StringBuilder examplesBuilder = new StringBuilder();
            examplesBuilder.Append("Get the help for help\n");
            examplesBuilder.AppendFormat("\t{0} {1} {2}", CMD_PREFIX, CommandName, CommandName);
            return examplesBuilder.ToString();
        }
        /// <summary>
        /// Left empty; help output is produced only by the overload that takes a Command.
        /// </summary>
        public override void Run(ParsedArguments opts)
        {
        }

        /// <summary>
        /// A null command falls through to the top-level help listing.
        /// </summary>
        public void Run(Command cmd)
        {
            if (cmd != null)
            {
                Console.WriteLine("Help for {0} command", cmd.CommandName);
                // The supplement is appended after a newline, so the description and supplement
                // wrap together as one block.
                string description = "Description: " + cmd.Description + "\n" + cmd.DescriptionSupplement;
                Console.WriteLine();
                Console.WriteLine(BlockWrite(description, 77, true));
                Console.WriteLine("\nOption descriptions:");
                StringBuilder optionsHelp = new StringBuilder();
                // The options help is built into a buffer first so it can be split and re-indented
                // line by line.
                cmd.GetFormattedOptionsHelp(optionsHelp);
                string[] optionsLine = optionsHelp.ToString().Split('\n');
                foreach (string line in optionsLine)
                {
                    // Each option line is indented by three spaces to sit under the heading.
                    Console.WriteLine("   {0}", line);
                }
                Console.WriteLine("Example commands: \n{0}\n", cmd.GetExamples());
            }
            else
            {
                ZebraCommandLine.PrintTopLevelHelp();
            }
        }
    }
}

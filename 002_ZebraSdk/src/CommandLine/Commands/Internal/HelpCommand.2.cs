/*
 * Prints help for one command, or the program's top-level help when no command is given. The
 * ParsedArguments override of Run does nothing; the text is printed by the Run(Command) overload,
 * which receives an already resolved command from its caller.
 */
using Zebra.Sdk.CommandLine.Internal;
using System.Text;


namespace Zebra.Sdk.CommandLine.Commands.Internal {
    internal class HelpCommand : Command {

        public override string CommandName {
            get { return "help"; }
        }

        public override string Description {
            get { return "Get information about other commands."; }
        }

        public override string HelpMessage {
            get {
                return GetDefaultHelpWithCustomUsage(string.Format("usage: {0} {1} <command>\n", ZebraCommandConstants.CMD_PREFIX, CommandName));
            }
        }

        protected override Zebra.Sdk.Util.Internal.Range ExpectedArgRange {
            get {
                return ZebraCommandConstants.ONE_ARG_RANGE;
            }
        }

        public override string GetExamples() {
            StringBuilder sb = new StringBuilder();
            sb.Append("Get the help for help\n");
            sb.AppendFormat("\t{0} {1} {2}",ZebraCommandConstants.CMD_PREFIX, CommandName, CommandName);
            return sb.ToString();
        }

        /// <summary>
        /// Left empty; help output goes through Run(Command) instead.
        /// </summary>
        public override void Run(ParsedArguments opts) {
        }

        public void Run(Command cmd) {
            if (cmd != null) {
                System.Console.WriteLine("Help for {0} command", cmd.CommandName);

                // The description and its supplement are joined and wrapped by BlockWrite at a
                // width of 77.
                string commandDescription = "Description: " + cmd.Description + "\n" + cmd.DescriptionSupplement;
                System.Console.WriteLine();
                System.Console.WriteLine(BlockWrite(commandDescription, 77, true));
                System.Console.WriteLine("\nOption descriptions:");

                StringBuilder builder = new StringBuilder();
                cmd.GetFormattedOptionsHelp(builder);

                // The options help is built as one string, then split on newlines so each line can
                // be indented by three spaces.
                string[] optionDescriptions = builder.ToString().Split('\n');
                foreach (string optionDescription in optionDescriptions) {
                    System.Console.WriteLine("   {0}",optionDescription);
                }

                System.Console.WriteLine("Example commands: \n{0}\n", cmd.GetExamples());
            } else {
                // A null command falls back to the top-level help.
                ZebraCommandLine.PrintTopLevelHelp();
            }
        }
    }
}

/*
 * Runs the command-line framework through ZebraCommandLine, with Cli capturing console output and
 * the exit code. The help tests go through the commands ZebraCommandLine lists. The other tests
 * hand a TestCommand and pre-split words to RunCommand, then check what Run received or which
 * error ended the run. The Console collection keeps these tests from running alongside other tests
 * in that collection.
 */
using Xunit;
using Zebra.Sdk.CommandLine.Internal;

namespace Zebra.Sdk.Tests
{
    /// <summary>
    /// The command-line framework, through ZebraCommandLine.
    /// </summary>
    [Collection("Console")]
    public class CommandLineTests
    {
        /// <summary>
        /// An empty line and "help nosuch" both list the commands with exit code 0; an unknown
        /// command lists them too but exits with 1.
        /// </summary>
        [Theory]
        [InlineData("", 0)]
        [InlineData("nosuch", 1)]
        [InlineData("help nosuch", 0)]
        public void TopLevelHelpListsTheCommands(string line, int exitCode)
        {
            (string output, int code) = Cli.Line(line);

            Assert.Matches(@"help +Get information about other commands\.", output);
            Assert.Equal(exitCode, code);
        }

        [Fact]
        public void HelpOfACommandPrintsItsOptions()
        {
            (string output, int code) = Cli.Run("help", "help");

            Assert.Contains("Help for help command", output);
            Assert.Contains("-v, --verbose", output);
            Assert.Equal(0, code);
        }

        /// <summary>
        /// "-n" fails because NAME's argument is required, and "--tcp -B" breaks the group that
        /// puts the connection options together.
        /// </summary>
        [Theory]
        [InlineData("p --nosuch", "Unknown option --nosuch")]
        [InlineData("", "Expected 1 to 2 argument(s), got 0")]
        [InlineData("p q r", "Expected 1 to 2 argument(s), got 3")]
        [InlineData("p --tcp -B", "Options --tcp and --bluetooth cannot be used together")]
        [InlineData("p -n", "Option -n needs an argument <name>")]
        [InlineData("p --fail", "it failed")]
        public void WrongArgumentsAndFailuresEndWithNonZeroExitCode(string line, string message)
        {
            // Parsed stays null unless Run gets past its FAIL check, so every row must stop before
            // the command keeps anything.
            TestCommand command = new TestCommand();

            (string output, int code) = Cli.Capture(() => ZebraCommandLine.RunCommand(command, Split(line)));

            Assert.Contains(message, output);
            Assert.Equal(1, code);
            Assert.Null(command.Parsed);
        }

        [Fact]
        public void ArgumentsAndOptionsReachTheCommand()
        {
            TestCommand command = new TestCommand();

            (string output, int code) = Cli.Capture(() => ZebraCommandLine.RunCommand(command, Split("p -n NAME -o -x --verbose")));

            Assert.Equal(0, code);
            Assert.Equal("p", command.Parsed.GetArg(0));
            // Only one argument was given, so the second reads as null.
            Assert.Null(command.Parsed.GetArg(1));
            Assert.Equal("NAME", command.Parsed.GetOptionArgument(TestCommand.NAME));
            Assert.True(command.Parsed.ContainsOption(TestCommand.OPTIONAL));
            // -o takes an optional argument, and since -x follows it, it gets none.
            Assert.Null(command.Parsed.GetOptionArgument(TestCommand.OPTIONAL));
            Assert.True(command.Parsed.ContainsOption(TestCommand.X));
            Assert.Contains("verbose on", output);
        }

        /// <summary>
        /// A bare address passes through unchanged; each connection option adds its kind as a
        /// prefix, e.g. --tcp gives TCP: and -U gives USB_DIRECT:.
        /// </summary>
        [Theory]
        [InlineData("1.2.3.4:6101", "1.2.3.4:6101")]
        [InlineData("1.2.3.4 --tcp", "TCP:1.2.3.4")]
        [InlineData("usb#vid_0a5f&pid_00f2#x -U", "USB_DIRECT:usb#vid_0a5f&pid_00f2#x")]
        [InlineData("Driver --driver", "USB:Driver")]
        [InlineData("11:22:33:44:55:66 --bluetooth", "BT:11:22:33:44:55:66")]
        public void ConnectionOptionsMakeTheConnectionString(string line, string connection)
        {
            TestCommand command = new TestCommand();

            Cli.Capture(() => ZebraCommandLine.RunCommand(command, Split(line)));

            Assert.Equal(connection, command.Connection);
        }

        private static string[] Split(string line)
        {
            // Empty entries are dropped, so an empty line gives no arguments.
            return line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// A command of this test only: one or two arguments, options with and without arguments,
        /// the connection options and their group.
        /// </summary>
        private class TestCommand : Command
        {
            /// <summary>
            /// The second AddArg parameter makes NAME's argument required and OPTIONAL's optional,
            /// as the -n and -o tests show.
            /// </summary>
            internal static readonly Option NAME = new Option("n", "name", "Name").AddArg("name", true);
            internal static readonly Option OPTIONAL = new Option("o", "optional", "Optional").AddArg("value", false);
            internal static readonly Option X = new Option("x", "xx", "X");
            internal static readonly Option FAIL = new Option("f", "fail", "Fail");

            internal ParsedArguments Parsed;
            internal string Connection;

            public TestCommand()
            {
                AddOptions(NAME, OPTIONAL, X, FAIL, ZebraCommandConstants.TCP_OPTION, ZebraCommandConstants.USB_OPTION,
                    ZebraCommandConstants.DRIVER_OPTION, ZebraCommandConstants.BLUETOOTH_OPTION);
                // The group makes the connection options exclusive of one another, the check the
                // "--tcp -B" row hits.
                groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
            }

            public override string CommandName => "test";

            public override string Description => "Test";

            public override string HelpMessage => DefaultHelpMessage;

            /// <summary>
            /// One or two positional arguments; zero or three end with the range error.
            /// </summary>
            protected override CommandRange ExpectedArgRange => new CommandRange(1, 2);

            public override string GetExamples() => "";

            public override void Run(ParsedArguments opts)
            {
                if (opts.ContainsOption(FAIL))
                {
                    throw new InvalidOperationException("it failed");
                }
                Parsed = opts;
                // Builds the connection string from the first argument and whichever connection
                // option was given.
                Connection = GetConnectionFromArgs(opts, opts.GetArg(0));
                VerbosePrint("verbose on");
            }
        }
    }
}

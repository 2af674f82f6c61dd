using System;
using System.Collections.Generic;
using System.Linq;
using Zebra.Sdk.CommandLine.Commands.Internal;

namespace Zebra.Sdk.CommandLine.Internal
{
    /// <summary>
    /// The command-line program: finds the command named by the first argument and runs it.
    /// </summary>
    /// <remarks>
    /// It lives in the library, not beside its caller in the program, because HelpCommand calls
    /// PrintTopLevelHelp and the library cannot reference the program.
    /// </remarks>
    internal static class ZebraCommandLine
    {
        /// <summary>
        /// Runs the command named by args[0] with the remaining arguments. No argument or an
        /// unknown command prints the top-level help; "help &lt;command&gt;" prints the help of
        /// that command. Sets Environment.ExitCode: 0, or 1 on a failure, whose message is printed.
        /// </summary>
        public static void Main(string[] args)
        {
            Environment.ExitCode = 0;
            if (args.Length == 0)
            {
                PrintTopLevelHelp();
                return;
            }

            Dictionary<string, Command> commands = FindCommands();
            if (!commands.TryGetValue(args[0], out Command command))
            {
                Console.Error.WriteLine($"Unknown command {args[0]}");
                PrintTopLevelHelp();
                Environment.ExitCode = 1;
                return;
            }

            if (command is HelpCommand helpCommand)
            {
                Command described = null;
                if (args.Length > 1)
                {
                    commands.TryGetValue(args[1], out described);
                }
                helpCommand.Run(described);
                return;
            }

            RunCommand(command, args.Skip(1).ToArray());
        }

        /// <summary>
        /// Parses <paramref name="args"/> for <paramref name="command"/> and runs it. Wrong
        /// arguments print their message and the command's help; a failure while running prints
        /// its message. Either sets Environment.ExitCode to 1.
        /// </summary>
        internal static void RunCommand(Command command, string[] args)
        {
            ParsedArguments parsed;
            try
            {
                parsed = command.ParseArguments(args);
            }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine(command.HelpMessage);
                Environment.ExitCode = 1;
                return;
            }

            try
            {
                command.Run(parsed);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                Environment.ExitCode = 1;
            }
        }

        /// <summary>
        /// Prints the program's usage and every command with its description.
        /// </summary>
        public static void PrintTopLevelHelp()
        {
            List<Command> commands = FindCommands().Values.OrderBy(c => c.CommandName, StringComparer.Ordinal).ToList();
            int width = commands.Max(c => c.CommandName.Length) + 3;
            Console.WriteLine($"usage: {ZebraCommandConstants.CMD_PREFIX} <command> [<args>] [<options>]");
            Console.WriteLine();
            Console.WriteLine("Commands:");
            foreach (Command command in commands)
            {
                Console.WriteLine($"   {command.CommandName.PadRight(width)}{command.Description}");
            }
            Console.WriteLine();
            Console.WriteLine($"See '{ZebraCommandConstants.CMD_PREFIX} help <command>' for the options of a command.");
        }

        /// <summary>
        /// One instance of every concrete Command of this assembly, by command name.
        /// </summary>
        private static Dictionary<string, Command> FindCommands()
        {
            return typeof(Command).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(Command)) && !t.IsAbstract)
                .Select(t => (Command)Activator.CreateInstance(t, true))
                .ToDictionary(c => c.CommandName);
        }
    }
}

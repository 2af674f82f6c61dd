using System;
using System.Collections.Generic;
using System.Text;

namespace Zebra.Sdk.CommandLine.Internal
{
    /// <summary>
    /// A command of the command-line program: its name, help, options and what it runs.
    /// </summary>
    internal abstract class Command
    {
        /// <summary>
        /// The options the command accepts; every command accepts the verbose option.
        /// </summary>
        protected List<Option> options = new List<Option>();

        /// <summary>
        /// Groups of options of which at most one may be given.
        /// </summary>
        protected List<OptionGroup> groups = new List<OptionGroup>();

        /// <summary>
        /// True when the verbose option was given.
        /// </summary>
        protected bool isVerbose;

        /// <summary>
        /// Creates the command with the verbose option.
        /// </summary>
        protected Command()
        {
            options.Add(ZebraCommandConstants.VERBOSE_OPTION);
        }

        /// <summary>
        /// The name the command is invoked by.
        /// </summary>
        public abstract string CommandName { get; }

        /// <summary>
        /// One line describing the command.
        /// </summary>
        public abstract string Description { get; }

        /// <summary>
        /// More text shown below the description in the command's help.
        /// </summary>
        public virtual string DescriptionSupplement
        {
            get { return ""; }
        }

        /// <summary>
        /// The usage and options, shown when the command is given wrong arguments.
        /// </summary>
        public abstract string HelpMessage { get; }

        /// <summary>
        /// How many positional arguments the command accepts.
        /// </summary>
        protected abstract CommandRange ExpectedArgRange { get; }

        /// <summary>
        /// Runs the command with the parsed arguments.
        /// </summary>
        public abstract void Run(ParsedArguments opts);

        /// <summary>
        /// Example command lines with a line of explanation each.
        /// </summary>
        public abstract string GetExamples();

        /// <summary>
        /// The help with a usage line naming no positional argument.
        /// </summary>
        protected string DefaultHelpMessage
        {
            get { return GetDefaultHelpWithCustomUsage($"usage: {ZebraCommandConstants.CMD_PREFIX} {CommandName} [<options>]\n"); }
        }

        /// <summary>
        /// The help made of <paramref name="usage"/> followed by the options.
        /// </summary>
        protected string GetDefaultHelpWithCustomUsage(string usage)
        {
            StringBuilder help = new StringBuilder(usage);
            help.Append("\nOptions:\n");
            GetFormattedOptionsHelp(help);
            return help.ToString();
        }

        /// <summary>
        /// Appends one line per option, "-n, --name &lt;arg&gt;" and its description, aligned in
        /// columns; no newline after the last.
        /// </summary>
        public void GetFormattedOptionsHelp(StringBuilder builder)
        {
            List<string> usages = options.ConvertAll(option =>
            {
                string usage = $"-{option.Name}, --{option.LongName}";
                if (option.ArgName != null)
                {
                    usage += option.ArgRequired ? $" <{option.ArgName}>" : $" [<{option.ArgName}>]";
                }
                return usage;
            });
            int width = 0;
            usages.ForEach(usage => width = Math.Max(width, usage.Length));
            for (int i = 0; i < options.Count; i++)
            {
                builder.Append(usages[i].PadRight(width + 3)).Append(options[i].Description);
                if (i < options.Count - 1)
                {
                    builder.Append('\n');
                }
            }
        }

        /// <summary>
        /// Prints <paramref name="message"/> on its own line in verbose mode.
        /// </summary>
        protected void VerbosePrint(string message)
        {
            if (isVerbose)
            {
                Console.WriteLine(message);
            }
        }

        /// <summary>
        /// Prints the formatted text as is (the format holds its own newline) in verbose mode.
        /// </summary>
        protected void VerboseFormatPrint(string format, params object[] args)
        {
            if (isVerbose)
            {
                Console.Write(format, args);
            }
        }

        /// <summary>
        /// Turns the printer argument into a connection string for the connection type option
        /// given (--tcp, --usb, --driver or --bluetooth); without one it is returned as given.
        /// </summary>
        protected string GetConnectionFromArgs(ParsedArguments opts, string printer)
        {
            if (opts.ContainsOption(ZebraCommandConstants.TCP_OPTION))
            {
                return "TCP:" + printer;
            }
            if (opts.ContainsOption(ZebraCommandConstants.USB_OPTION))
            {
                return "USB_DIRECT:" + printer;
            }
            if (opts.ContainsOption(ZebraCommandConstants.DRIVER_OPTION))
            {
                return "USB:" + printer;
            }
            if (opts.ContainsOption(ZebraCommandConstants.BLUETOOTH_OPTION))
            {
                return "BT:" + printer;
            }
            return printer;
        }

        /// <summary>
        /// Adds options the command accepts.
        /// </summary>
        protected void AddOptions(params Option[] newOptions)
        {
            options.AddRange(newOptions);
        }

        /// <summary>
        /// Wraps <paramref name="text"/> into lines of at most <paramref name="width"/> characters,
        /// keeping its own line breaks; with <paramref name="breakAtSpaces"/> a line ends at the
        /// last space that fits (a word longer than the line is still cut).
        /// </summary>
        protected static string BlockWrite(string text, int width, bool breakAtSpaces)
        {
            StringBuilder block = new StringBuilder();
            string[] paragraphs = text.Split('\n');
            for (int p = 0; p < paragraphs.Length; p++)
            {
                string rest = paragraphs[p];
                while (rest.Length > width)
                {
                    int space = breakAtSpaces ? rest.LastIndexOf(' ', width) : -1;
                    int cut = space > 0 ? space : width;
                    block.Append(rest, 0, cut).Append('\n');
                    rest = rest.Substring(space > 0 ? cut + 1 : cut);
                }
                block.Append(rest);
                if (p < paragraphs.Length - 1)
                {
                    block.Append('\n');
                }
            }
            return block.ToString();
        }

        /// <summary>
        /// Parses the command's arguments: "--longName" or "-name" is an option (followed by its
        /// argument when it takes one; an optional argument is taken unless the next word starts
        /// with '-'), anything else a positional argument. Sets verbose mode.
        /// </summary>
        /// <exception cref="ArgumentException">An unknown option, a missing option argument, two
        /// options of one group, or a number of positional arguments outside the range.</exception>
        internal ParsedArguments ParseArguments(string[] args)
        {
            ParsedArguments parsed = new ParsedArguments();
            for (int i = 0; i < args.Length; i++)
            {
                string word = args[i];
                Option option;
                if (word.StartsWith("--") && word.Length > 2)
                {
                    option = options.Find(o => o.LongName == word.Substring(2));
                }
                else if (word.StartsWith("-") && word.Length > 1)
                {
                    option = options.Find(o => o.Name == word.Substring(1));
                }
                else
                {
                    parsed.AddArg(word);
                    continue;
                }
                if (option == null)
                {
                    throw new ArgumentException($"Unknown option {word}");
                }
                string argument = null;
                bool hasNext = i + 1 < args.Length;
                if (option.ArgName != null && option.ArgRequired)
                {
                    if (!hasNext)
                    {
                        throw new ArgumentException($"Option {word} needs an argument <{option.ArgName}>");
                    }
                    argument = args[++i];
                }
                else if (option.ArgName != null && hasNext && !args[i + 1].StartsWith("-"))
                {
                    argument = args[++i];
                }
                parsed.AddOption(option, argument);
            }

            foreach (OptionGroup group in groups)
            {
                List<Option> given = group.Options.FindAll(parsed.ContainsOption);
                if (given.Count > 1)
                {
                    throw new ArgumentException($"Options --{given[0].LongName} and --{given[1].LongName} cannot be used together");
                }
            }

            CommandRange range = ExpectedArgRange;
            if (!range.Contains(parsed.ArgSize))
            {
                string expected = range.Min == range.Max ? range.Min.ToString() : $"{range.Min} to {range.Max}";
                throw new ArgumentException($"Expected {expected} argument(s), got {parsed.ArgSize}");
            }

            isVerbose = parsed.ContainsOption(ZebraCommandConstants.VERBOSE_OPTION);
            return parsed;
        }
    }
}

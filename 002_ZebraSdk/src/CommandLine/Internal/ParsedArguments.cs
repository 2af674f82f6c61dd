using System.Collections.Generic;

namespace Zebra.Sdk.CommandLine.Internal
{
    /// <summary>
    /// The positional arguments and options given to a command.
    /// </summary>
    internal class ParsedArguments
    {
        private readonly List<string> args = new List<string>();
        private readonly Dictionary<Option, string> options = new Dictionary<Option, string>();

        /// <summary>
        /// The number of positional arguments.
        /// </summary>
        public int ArgSize
        {
            get { return args.Count; }
        }

        /// <summary>
        /// The positional argument at <paramref name="index"/>, or null past the end.
        /// </summary>
        public string GetArg(int index)
        {
            return index >= 0 && index < args.Count ? args[index] : null;
        }

        /// <summary>
        /// True when <paramref name="option"/> was given.
        /// </summary>
        public bool ContainsOption(Option option)
        {
            return options.ContainsKey(option);
        }

        /// <summary>
        /// The argument given with <paramref name="option"/>, or null when the option or its
        /// argument is absent.
        /// </summary>
        public string GetOptionArgument(Option option)
        {
            return options.TryGetValue(option, out string value) ? value : null;
        }

        internal void AddArg(string arg)
        {
            args.Add(arg);
        }

        internal void AddOption(Option option, string argument)
        {
            options[option] = argument;
        }
    }
}

namespace Zebra.Sdk.CommandLine.Internal
{
    /// <summary>
    /// A command-line option, given as -Name or --LongName, optionally followed by one argument.
    /// </summary>
    internal class Option
    {
        /// <summary>
        /// Creates an option without an argument.
        /// </summary>
        public Option(string name, string longName, string description)
        {
            Name = name;
            LongName = longName;
            Description = description;
        }

        /// <summary>
        /// The short name, used as -Name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The long name, used as --LongName.
        /// </summary>
        public string LongName { get; }

        /// <summary>
        /// The text shown in the help.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// The name of the option's argument shown in the help, or null when it takes none.
        /// </summary>
        public string ArgName { get; private set; }

        /// <summary>
        /// True when the argument must follow the option; false when it may be left out.
        /// </summary>
        public bool ArgRequired { get; private set; }

        /// <summary>
        /// Gives the option an argument and returns the option itself.
        /// </summary>
        public Option AddArg(string argName, bool required)
        {
            ArgName = argName;
            ArgRequired = required;
            return this;
        }

        /// <summary>
        /// The short name, as written after a single dash.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}

using System.Collections.Generic;

namespace Zebra.Sdk.CommandLine.Internal
{
    /// <summary>
    /// Options of which at most one may be given at a time.
    /// </summary>
    internal class OptionGroup
    {
        /// <summary>
        /// The options of the group.
        /// </summary>
        public List<Option> Options { get; } = new List<Option>();

        /// <summary>
        /// Adds <paramref name="options"/> to the group and returns the group itself.
        /// </summary>
        public OptionGroup CreateGroup(params Option[] options)
        {
            Options.AddRange(options);
            return this;
        }
    }
}

using System;

namespace Zebra.Sdk.CommandLine.Internal.Annotations
{
    /// <summary>
    /// Names the command a class provides. Commands are found by their type, not by this
    /// attribute, so it only records the name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class CommandAttribute : Attribute
    {
        /// <summary>
        /// Marks a class as providing the command <paramref name="name"/>.
        /// </summary>
        public CommandAttribute(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The command name.
        /// </summary>
        public string Name { get; }
    }
}

namespace Zebra.Sdk.CommandLine.Internal
{
    /// <summary>
    /// The inclusive range of positional arguments a command accepts.
    /// </summary>
    internal class CommandRange
    {
        /// <summary>
        /// Creates a range from <paramref name="min"/> to <paramref name="max"/>, both included.
        /// </summary>
        public CommandRange(int min, int max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>
        /// The fewest arguments accepted.
        /// </summary>
        public int Min { get; }

        /// <summary>
        /// The most arguments accepted.
        /// </summary>
        public int Max { get; }

        /// <summary>
        /// True when <paramref name="count"/> lies within the range.
        /// </summary>
        public bool Contains(int count)
        {
            return count >= Min && count <= Max;
        }
    }
}

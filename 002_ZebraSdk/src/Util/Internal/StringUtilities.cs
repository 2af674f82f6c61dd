namespace Zebra.Sdk.Util.Internal
{
    /// <summary>
    /// String helpers for printer replies and commands.
    /// </summary>
    internal static class StringUtilities
    {
        /// <summary>
        /// The line end printers expect after a command.
        /// </summary>
        public const string CRLF = "\r\n";

        /// <summary>
        /// Removes one double quote from each end of <paramref name="s"/>, where there is one.
        /// </summary>
        public static string StripQuotes(this string s)
        {
            if (s == null)
            {
                return null;
            }
            if (s.StartsWith("\""))
            {
                s = s.Substring(1);
            }
            if (s.EndsWith("\""))
            {
                s = s.Substring(0, s.Length - 1);
            }
            return s;
        }
    }
}

// Stands in for the printer device: the listing of all its settings ("allconfig") that backups and profiles read.
using System.Text;
using System.Text.RegularExpressions;

namespace PrinterStandIn
{
    public partial class PrinterProtocol
    {
        private static readonly Regex AllConfigSgd = new Regex("^! U1 getvar\\s+\"allconfig\"\\s*$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Answers <c>getvar "allconfig"</c> with every setting the printer holds, one "name=value" a
        /// line, between quotes. Returns the chars used, 0 while incomplete, -1 for anything else.
        /// </summary>
        private int HandleBackup(string text, MemoryStream replies)
        {
            int end = text.IndexOf('\n');
            if (!text.StartsWith("! U1 ") || !AllConfigSgd.IsMatch(text.Substring(0, Math.Max(end, 0)).TrimEnd('\r')))
            {
                return -1;
            }
            StringBuilder listing = new StringBuilder("\"");
            foreach (KeyValuePair<string, string> setting in state.Settings)
            {
                listing.Append(setting.Key + "=" + setting.Value + "\r\n");
            }
            Reply(replies, listing.Append('"').ToString());
            return end + 1;
        }
    }
}

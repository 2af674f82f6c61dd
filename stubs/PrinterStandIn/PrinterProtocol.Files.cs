// Stands in for the printer device: file downloads (CISDF), deletes and uploads ("file.type").
using System.Text;
using System.Text.RegularExpressions;

namespace PrinterStandIn
{
    public partial class PrinterProtocol
    {
        private static readonly Regex CisdfHeader = new Regex("^! CISDF\r\n([^\r\n]+)\r\n(\\d+)\r\n([0-9A-Fa-f]{1,4})\r\n");
        private static readonly Regex FileSgd = new Regex("^! U1 (do|setvar)\\s+\"(file\\.type|file\\.delete)\"\\s+\"([^\"]*)\"\\s*$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Handles the file commands at the start of <paramref name="text"/>: a CISDF download (lines
        /// "! CISDF", name, size, checksum, then the bytes) stores the file when size and checksum
        /// agree; <c>do "file.type" "NAME"</c> answers the file's bytes between quotes (none for a
        /// missing file); <c>setvar "file.delete" "PATTERN"</c> deletes. Returns the chars used, 0 while
        /// incomplete, -1 for anything else.
        /// </summary>
        private int HandleFiles(string text, MemoryStream replies)
        {
            if (text.StartsWith("! CISDF"))
            {
                Match header = CisdfHeader.Match(text);
                if (!header.Success)
                {
                    return text.Split("\r\n").Length < 5 ? 0 : -1;
                }
                int size = int.Parse(header.Groups[2].Value);
                if (text.Length < header.Length + size)
                {
                    return 0;
                }
                byte[] contents = Encoding.Latin1.GetBytes(text.Substring(header.Length, size));
                if ((contents.Sum(b => b) & 0xFFFF) == Convert.ToInt32(header.Groups[3].Value, 16))
                {
                    string stored = state.StoreFile(Utf8(header.Groups[1].Value), contents);
                    log?.WriteLine("Stored file " + stored + " (" + size + " bytes)");
                }
                else
                {
                    log?.WriteLine("Dropped file " + header.Groups[1].Value + ": checksum does not match");
                }
                return header.Length + size;
            }
            int end = text.IndexOf('\n');
            Match sgd = text.StartsWith("! U1 ") && end > 0 ? FileSgd.Match(Utf8(text.Substring(0, end).TrimEnd('\r'))) : Match.Empty;
            if (!sgd.Success)
            {
                return -1;
            }
            string name = sgd.Groups[3].Value;
            if (sgd.Groups[2].Value.Equals("file.delete", StringComparison.OrdinalIgnoreCase))
            {
                List<string> deleted = state.DeleteFiles(name);
                log?.WriteLine("Deleted files: " + string.Join(", ", deleted));
            }
            else if (sgd.Groups[1].Value.Equals("do", StringComparison.OrdinalIgnoreCase))
            {
                string found = state.FindFiles(name).FirstOrDefault();
                replies.WriteByte((byte)'"');
                replies.Write(found == null ? new byte[0] : state.Files[found]);
                replies.WriteByte((byte)'"');
            }
            return end + 1;
        }
    }
}

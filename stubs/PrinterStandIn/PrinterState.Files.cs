// Stands in for the printer device: its file store, kept by drive ("E:NAME.EXT").
using System.Text.RegularExpressions;

namespace PrinterStandIn
{
    public partial class PrinterState
    {
        /// <summary>
        /// When set, the folder where each file stored through <see cref="StoreFile"/> is also kept,
        /// under its printer name ("E:NAME.EXT"), for an FTP server to serve.
        /// </summary>
        public string FilesFolder { get; set; }

        /// <summary>
        /// Stores <paramref name="contents"/> under <paramref name="name"/> as the printer names files:
        /// upper case, on drive E: unless a drive is given, the name cut to 16 chars and the extension
        /// to 3. Returns the name stored under.
        /// </summary>
        public string StoreFile(string name, byte[] contents)
        {
            Match parts = Regex.Match(name.ToUpperInvariant(), "^(?:([A-Z]):)?(.*?)(?:\\.([^.]*))?$");
            string drive = parts.Groups[1].Success ? parts.Groups[1].Value : "E";
            string stored = drive + ":" + Cut(parts.Groups[2].Value, 16) + "." + Cut(parts.Groups[3].Value, 3);
            Files[stored] = contents;
            if (FilesFolder != null)
            {
                File.WriteAllBytes(Path.Combine(FilesFolder, stored), contents);
            }
            return stored;
        }

        /// <summary>
        /// The names of the files that match <paramref name="pattern"/>: <c>[DRIVE:]NAME.EXT</c>, "*" any
        /// chars, no drive any drive, case ignored.
        /// </summary>
        public List<string> FindFiles(string pattern)
        {
            string withDrive = pattern.Contains(':') ? pattern : "*:" + pattern;
            Regex match = new Regex("^" + Regex.Escape(withDrive).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);
            return Files.Keys.Where(name => match.IsMatch(name)).ToList();
        }

        /// <summary>
        /// Deletes the files that match <paramref name="pattern"/> (see <see cref="FindFiles"/>); returns their names.
        /// </summary>
        public List<string> DeleteFiles(string pattern)
        {
            List<string> deleted = FindFiles(pattern);
            foreach (string name in deleted)
            {
                Files.Remove(name);
                if (FilesFolder != null)
                {
                    File.Delete(Path.Combine(FilesFolder, name));
                }
            }
            return deleted;
        }

        private static string Cut(string text, int length)
        {
            return text.Length > length ? text.Substring(0, length) : text;
        }
    }
}

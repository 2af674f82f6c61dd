using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using Zebra.Sdk.Device;

namespace Zebra.Sdk.Printer.Internal
{
    /// <summary>
    /// The form of a backup or profile file: a zip archive holding the printer's settings
    /// ("settings.txt", one "name=value" a line) and its files, each printer file "E:NAME.EXT" as
    /// "files/E/NAME.EXT".
    /// </summary>
    internal static class ProfileArchive
    {
        /// <summary>
        /// The entry that holds the settings.
        /// </summary>
        public const string SettingsEntry = "settings.txt";

        private const string FilesFolder = "files/";

        /// <summary>
        /// The entry name of the printer file <paramref name="printerFileName"/> ("E:NAME.EXT").
        /// </summary>
        public static string EntryName(string printerFileName)
        {
            return FilesFolder + printerFileName.Replace(':', '/');
        }

        /// <summary>
        /// The printer file names and contents of the file entries of <paramref name="entries"/>.
        /// </summary>
        public static Dictionary<string, byte[]> Files(Dictionary<string, byte[]> entries)
        {
            Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
            foreach (KeyValuePair<string, byte[]> entry in entries)
            {
                if (entry.Key.StartsWith(FilesFolder))
                {
                    files[entry.Key.Substring(FilesFolder.Length).Replace('/', ':')] = entry.Value;
                }
            }
            return files;
        }

        /// <summary>
        /// The settings of <paramref name="entries"/>, by name, in the order they are listed.
        /// </summary>
        public static List<KeyValuePair<string, string>> Settings(Dictionary<string, byte[]> entries)
        {
            List<KeyValuePair<string, string>> settings = new List<KeyValuePair<string, string>>();
            foreach (string line in Encoding.UTF8.GetString(entries[SettingsEntry]).Split('\n'))
            {
                int equals = line.IndexOf('=');
                if (equals > 0)
                {
                    settings.Add(new KeyValuePair<string, string>(line.Substring(0, equals), line.Substring(equals + 1).TrimEnd('\r')));
                }
            }
            return settings;
        }

        /// <summary>
        /// Reads the entries (not the folders) of the archive <paramref name="path"/>, by name.
        /// </summary>
        /// <exception cref="ZebraIllegalArgumentException">If the file is not a zip archive holding
        /// <see cref="SettingsEntry"/>.</exception>
        public static Dictionary<string, byte[]> Read(string path)
        {
            Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>();
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(path))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        if (entry.Name.Length > 0)
                        {
                            using (Stream stream = entry.Open())
                            using (MemoryStream contents = new MemoryStream())
                            {
                                stream.CopyTo(contents);
                                entries[entry.FullName] = contents.ToArray();
                            }
                        }
                    }
                }
            }
            catch (InvalidDataException e)
            {
                throw new ZebraIllegalArgumentException(path + " is not a backup or profile: " + e.Message);
            }
            if (!entries.ContainsKey(SettingsEntry))
            {
                throw new ZebraIllegalArgumentException(path + " is not a backup or profile: it holds no " + SettingsEntry);
            }
            return entries;
        }

        /// <summary>
        /// Writes <paramref name="entries"/> to the archive <paramref name="path"/>, replacing any file there.
        /// </summary>
        public static void Write(string path, Dictionary<string, byte[]> entries)
        {
            using (ZipArchive archive = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                foreach (KeyValuePair<string, byte[]> entry in entries)
                {
                    using (Stream stream = archive.CreateEntry(entry.Key).Open())
                    {
                        stream.Write(entry.Value, 0, entry.Value.Length);
                    }
                }
            }
        }
    }
}

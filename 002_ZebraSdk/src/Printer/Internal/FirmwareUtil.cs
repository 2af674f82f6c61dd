using System;
using System.IO;
using System.Text;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer.Internal
{
    /// <summary>
    /// Reads the firmware version of a printer and of a firmware file, and compares the two.
    /// </summary>
    /// <remarks>
    /// A firmware file starts with the line <c>~FIRMWARE &lt;version&gt; &lt;length&gt;</c>; the
    /// image of <c>length</c> bytes follows it.
    /// </remarks>
    internal static class FirmwareUtil
    {
        /// <summary>
        /// The first word of a firmware file.
        /// </summary>
        private static readonly string FIRMWARE_HEADER = "~FIRMWARE";

        /// <summary>
        /// The longest first line read when looking for the version.
        /// </summary>
        private static readonly int MAX_HEADER_LENGTH = 256;

        /// <summary>
        /// Returns the firmware version the printer runs ("appl.name").
        /// </summary>
        /// <exception cref="ConnectionException">If the connection is not open or the I/O fails.</exception>
        public static string GetFWVersionFromPrinterConnection(Connection connection)
        {
            return SGD.GET("appl.name", connection);
        }

        /// <summary>
        /// Returns the version named by the first line of a firmware file, or an empty string when the
        /// file does not start with a firmware header.
        /// </summary>
        public static string ExtractFirmwareVersion(Stream firmwareStream)
        {
            StringBuilder line = new StringBuilder();
            int b;
            while (line.Length < MAX_HEADER_LENGTH && (b = firmwareStream.ReadByte()) >= 0 && b != '\n')
            {
                line.Append((char)b);
            }
            string[] words = line.ToString().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            return words.Length > 1 && words[0] == FIRMWARE_HEADER ? words[1] : string.Empty;
        }

        /// <summary>
        /// True when the file's version is known and equals the printer's, ignoring case and the
        /// blanks around them.
        /// </summary>
        public static bool FirmwareVersionsMatch(string printerVersion, string fileVersion)
        {
            return !string.IsNullOrWhiteSpace(fileVersion)
                && string.Equals(printerVersion?.Trim(), fileVersion.Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }
}

using System.Text;

namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// Wraps a TrueType font in the ZPL command that stores it on a printer:
    /// <c>~DYd:NAME,B,x,size,,</c> followed by the font bytes, where x is T for a TTF and E for a
    /// TTE (TrueType extension) file.
    /// </summary>
    public static class FontConverterZpl
    {
        /// <summary>
        /// Writes the download command of a TTF font to the output stream.
        /// </summary>
        /// <param name="sourceFont">The font file contents, read to its end.</param>
        /// <param name="destination">Receives the command; it is left open.</param>
        /// <param name="pathOnPrinter">The name on the printer, e.g. E:FONT.TTF; the drive defaults to E:.</param>
        public static void SaveAsTtfPrinterFont(Stream sourceFont, Stream destination, string pathOnPrinter)
        {
            SaveAsPrinterFont(sourceFont, destination, pathOnPrinter, 'T');
        }

        /// <summary>
        /// Writes the download command of a TTE font to the output stream.
        /// </summary>
        /// <param name="sourceFont">The font file contents, read to its end.</param>
        /// <param name="destination">Receives the command; it is left open.</param>
        /// <param name="pathOnPrinter">The name on the printer, e.g. E:FONT.TTE; the drive defaults to E:.</param>
        public static void SaveAsTtePrinterFont(Stream sourceFont, Stream destination, string pathOnPrinter)
        {
            SaveAsPrinterFont(sourceFont, destination, pathOnPrinter, 'E');
        }

        private static void SaveAsPrinterFont(Stream sourceFont, Stream destination, string pathOnPrinter, char extensionCode)
        {
            MemoryStream font = new MemoryStream();
            sourceFont.CopyTo(font);

            int colon = pathOnPrinter.IndexOf(':');
            string drive = colon > 0 ? pathOnPrinter.Substring(0, colon) : "E";
            string name = Path.GetFileNameWithoutExtension(pathOnPrinter.Substring(colon + 1));

            byte[] header = Encoding.UTF8.GetBytes($"~DY{drive}:{name},B,{extensionCode},{font.Length},,");
            destination.Write(header, 0, header.Length);
            font.WriteTo(destination);
            destination.Flush();
        }
    }
}

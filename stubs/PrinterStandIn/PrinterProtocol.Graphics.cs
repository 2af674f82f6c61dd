// Stands in for the printer device: graphic (~DG) and font (~DY) downloads.
using System.Text.RegularExpressions;

namespace PrinterStandIn
{
    public partial class PrinterProtocol
    {
        private static readonly Regex GraphicHeader = new Regex("^~DG([^,]+),(\\d+),(\\d+),", RegexOptions.IgnoreCase);
        private static readonly Regex FontHeader = new Regex("^~DY([^,]+),([AB]),([TE]),(\\d+),(\\d*),", RegexOptions.IgnoreCase);

        /// <summary>
        /// Handles a download at the start of <paramref name="text"/>: <c>~DGname,total,bytes a row,</c>
        /// then total bytes in hex, stored as name.GRF; <c>~DYname,f,x,total,,</c> then total bytes, in
        /// hex (f = A) or as they are (f = B), stored as name.TTF (x = T) or name.TTE (x = E). Returns
        /// the chars used, 0 while incomplete, -1 for anything else.
        /// </summary>
        private int HandleDownloads(string text)
        {
            if (!text.StartsWith("~DG", StringComparison.OrdinalIgnoreCase) && !text.StartsWith("~DY", StringComparison.OrdinalIgnoreCase))
            {
                return -1;
            }
            bool graphic = char.ToUpperInvariant(text[2]) == 'G';
            Match header = (graphic ? GraphicHeader : FontHeader).Match(text);
            if (!header.Success)
            {
                // Wait for the header while it can still come (it is short and on one line).
                return text.Length < 200 && !text.Contains('\n') ? 0 : -1;
            }
            int total = int.Parse(header.Groups[graphic ? 2 : 4].Value);
            bool hex = graphic || header.Groups[2].Value.Equals("A", StringComparison.OrdinalIgnoreCase);
            int length = hex ? 2 * total : total;
            if (text.Length < header.Length + length)
            {
                return 0;
            }
            string data = text.Substring(header.Length, length);
            string name = Utf8(header.Groups[1].Value);
            string extension = graphic ? "GRF" : header.Groups[3].Value.Equals("T", StringComparison.OrdinalIgnoreCase) ? "TTF" : "TTE";
            byte[] contents;
            try
            {
                contents = hex ? Convert.FromHexString(data) : System.Text.Encoding.Latin1.GetBytes(data);
            }
            catch (FormatException)
            {
                log?.WriteLine("Dropped download " + name + ": the data is not hex");
                return header.Length + length;
            }
            string stored = state.StoreFile(Path.ChangeExtension(name, extension), contents);
            log?.WriteLine("Stored file " + stored + " (" + total + " bytes)");
            return header.Length + length;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer.Internal
{
    /// <summary>
    /// Fills a ZPL template's <c>^FN</c> fields with the values of each label and writes one
    /// format a label, for <see cref="XmlPrinter"/> and <see cref="CsvPrinter"/>.
    /// </summary>
    /// <remarks>
    /// A field is <c>^FNn</c> or <c>^FNn"name"</c>, optionally followed by a default <c>^FD</c>.
    /// A value keyed by the field's number or name takes the place of the <c>^FN</c> and of its
    /// default; a field without a value keeps its default. A value whose key no field has is left
    /// out. The template's <c>^DF</c> (store format) and <c>^PQ</c> are dropped, so each label is
    /// printed, and <c>^PQ</c> with the quantity goes before the last <c>^XZ</c>.
    /// </remarks>
    internal static class TemplateMerger
    {
        private static readonly Regex FieldPattern = new Regex("\\^FN(\\d+)(?:\"([^\"]*)\")?(\\^FD[^\\^]*)?", RegexOptions.IgnoreCase);
        private static readonly Regex StoreOrQuantityPattern = new Regex("\\^DF[^\\^~]*(\\^FS)?|\\^PQ[^\\^~]*", RegexOptions.IgnoreCase);

        /// <summary>
        /// Merges each of <paramref name="labels"/> (field number or name, value) with the template
        /// and writes the formats to <paramref name="output"/>, and to <paramref name="destination"/>
        /// when that connection string is not null.
        /// </summary>
        /// <param name="templateFilename">A local file, else (when printing) a file stored on the printer.</param>
        /// <param name="quantity">Copies of each label; null for 1.</param>
        /// <exception cref="ArgumentException">No template is given.</exception>
        /// <exception cref="FormatException">The quantity is not a number.</exception>
        /// <exception cref="ConnectionException">The printer cannot be reached.</exception>
        public static void Print(string destination, IEnumerable<List<KeyValuePair<string, string>>> labels, string templateFilename, string quantity, Stream output, bool verbose)
        {
            if (templateFilename == null)
            {
                throw new ArgumentException("A template file must be given");
            }
            int copies = quantity == null ? 1 : int.Parse(quantity);
            string template;
            if (destination == null || File.Exists(templateFilename))
            {
                template = File.ReadAllText(templateFilename, Encoding.UTF8);
            }
            else
            {
                Log(verbose, "Reading template " + templateFilename + " from the printer");
                template = Encoding.UTF8.GetString(PrinterUtil.GetObjectFromPrinter(destination, templateFilename));
            }
            template = StoreOrQuantityPattern.Replace(template, "");
            MatchCollection fields = FieldPattern.Matches(template);

            Connection connection = destination == null ? null : ConnectionBuilder.Build(destination);
            try
            {
                connection?.Open();
                int count = 0;
                foreach (List<KeyValuePair<string, string>> label in labels)
                {
                    foreach (KeyValuePair<string, string> value in label)
                    {
                        if (!fields.Any(field => IsKeyOf(field, value.Key)))
                        {
                            Log(verbose, "The template has no field " + value.Key + ", its value is left out");
                        }
                    }
                    string format = FieldPattern.Replace(template, field =>
                    {
                        int index = label.FindLastIndex(value => IsKeyOf(field, value.Key));
                        return index < 0 ? field.Groups[3].Value : "^FD" + label[index].Value;
                    });
                    int end = format.LastIndexOf("^XZ", StringComparison.OrdinalIgnoreCase);
                    if (end >= 0)
                    {
                        format = format.Insert(end, "^PQ" + copies);
                    }
                    if (!format.EndsWith("\n"))
                    {
                        format += "\n";
                    }
                    byte[] data = Encoding.UTF8.GetBytes(format);
                    output.Write(data, 0, data.Length);
                    connection?.Write(data);
                    count++;
                }
                Log(verbose, count + " label(s) of " + copies + " copies");
            }
            finally
            {
                connection?.Close();
            }
        }

        private static bool IsKeyOf(Match field, string key)
        {
            return key == field.Groups[1].Value || (field.Groups[2].Success && string.Equals(key, field.Groups[2].Value, StringComparison.OrdinalIgnoreCase));
        }

        private static void Log(bool verbose, string message)
        {
            if (verbose)
            {
                Console.WriteLine(message);
            }
        }
    }
}

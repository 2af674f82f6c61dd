using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer.Internal;

namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// Prints CSV data with a ZPL template. Each row is one label; its n-th value fills the
    /// template's field <c>^FNn</c>. A value in double quotes may hold commas, line breaks and
    /// doubled quotes; empty lines are skipped.
    /// </summary>
    public static class CsvPrinter
    {
        /// <summary>
        /// Fills the template with each row of <paramref name="sourceDataStream"/> and sends the
        /// formats to the printer at <paramref name="destinationDevice"/>, writing them also to
        /// <paramref name="outputDataStream"/>.
        /// </summary>
        /// <param name="destinationDevice">The printer's connection string.</param>
        /// <param name="sourceDataStream">The CSV data.</param>
        /// <param name="templateFilename">A local template file, else a file stored on the printer (e.g. E:FORMAT.ZPL).</param>
        /// <param name="defaultQuantityString">Copies of each label; null for 1.</param>
        /// <param name="outputDataStream">Receives the formats sent.</param>
        /// <param name="verbose">Whether to print progress to the console.</param>
        /// <exception cref="ConnectionException">The printer cannot be reached.</exception>
        public static void Print(string destinationDevice, Stream sourceDataStream, string templateFilename, string defaultQuantityString, Stream outputDataStream, bool verbose)
        {
            TemplateMerger.Print(destinationDevice, ReadRows(sourceDataStream), templateFilename, defaultQuantityString, outputDataStream, verbose);
        }

        /// <summary>
        /// Fills the local template file with each row of <paramref name="sourceDataStream"/> and
        /// writes the formats to <paramref name="outputDataStream"/>.
        /// </summary>
        public static void Print(Stream sourceDataStream, string templateFilename, string defaultQuantityString, Stream outputDataStream)
        {
            TemplateMerger.Print(null, ReadRows(sourceDataStream), templateFilename, defaultQuantityString, outputDataStream, false);
        }

        private static List<List<KeyValuePair<string, string>>> ReadRows(Stream source)
        {
            string text = new StreamReader(source, Encoding.UTF8).ReadToEnd();
            List<List<KeyValuePair<string, string>>> rows = new List<List<KeyValuePair<string, string>>>();
            List<KeyValuePair<string, string>> row = new List<KeyValuePair<string, string>>();
            StringBuilder value = new StringBuilder();
            bool quoted = false;
            bool empty = true;
            for (int i = 0; i <= text.Length; i++)
            {
                char c = i < text.Length ? text[i] : '\n';
                if (quoted)
                {
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"')
                    {
                        value.Append(c);
                        i++;
                    }
                    else if (c == '"')
                    {
                        quoted = false;
                    }
                    else
                    {
                        value.Append(c);
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                    empty = false;
                }
                else if (c == ',' || c == '\n')
                {
                    if (c == ',' || !empty)
                    {
                        row.Add(new KeyValuePair<string, string>((row.Count + 1).ToString(), value.ToString()));
                    }
                    value.Clear();
                    empty = false;
                    if (c == '\n')
                    {
                        if (row.Count > 0)
                        {
                            rows.Add(row);
                        }
                        row = new List<KeyValuePair<string, string>>();
                        empty = true;
                    }
                }
                else if (c != '\r')
                {
                    value.Append(c);
                    empty = false;
                }
            }
            return rows;
        }
    }
}

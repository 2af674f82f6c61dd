using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer.Internal;

namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// Prints XML data with a ZPL template. Each child element of the root is one label; each of
    /// its child elements fills the template's <c>^FN</c> field of its name (<c>^FN1"name"</c>),
    /// or of its number when named <c>FN</c> and the number (<c>&lt;FN1&gt;</c>).
    /// </summary>
    public static class XmlPrinter
    {
        private static readonly Regex NumberName = new Regex("^FN(\\d+)$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Fills the template with each label of <paramref name="sourceDataStream"/> and sends the
        /// formats to the printer at <paramref name="destinationDevice"/>, writing them also to
        /// <paramref name="outputDataStream"/>.
        /// </summary>
        /// <param name="destinationDevice">The printer's connection string.</param>
        /// <param name="sourceDataStream">The XML data.</param>
        /// <param name="templateFilename">A local template file, else a file stored on the printer (e.g. E:FORMAT.ZPL).</param>
        /// <param name="defaultQuantityString">Copies of each label; null for 1.</param>
        /// <param name="outputDataStream">Receives the formats sent.</param>
        /// <param name="verbose">Whether to print progress to the console.</param>
        /// <exception cref="System.Xml.XmlException">The data is not XML.</exception>
        /// <exception cref="ConnectionException">The printer cannot be reached.</exception>
        public static void Print(string destinationDevice, Stream sourceDataStream, string templateFilename, string defaultQuantityString, Stream outputDataStream, bool verbose)
        {
            TemplateMerger.Print(destinationDevice, ReadLabels(sourceDataStream), templateFilename, defaultQuantityString, outputDataStream, verbose);
        }

        /// <summary>
        /// Fills the local template file with each label of <paramref name="sourceDataStream"/> and
        /// writes the formats to <paramref name="outputDataStream"/>.
        /// </summary>
        /// <exception cref="System.Xml.XmlException">The data is not XML.</exception>
        public static void Print(Stream sourceDataStream, string templateFilename, string defaultQuantityString, Stream outputDataStream)
        {
            TemplateMerger.Print(null, ReadLabels(sourceDataStream), templateFilename, defaultQuantityString, outputDataStream, false);
        }

        private static List<List<KeyValuePair<string, string>>> ReadLabels(Stream source)
        {
            return XDocument.Load(source).Root.Elements()
                .Select(label => label.Elements().Select(field =>
                {
                    Match number = NumberName.Match(field.Name.LocalName);
                    return new KeyValuePair<string, string>(number.Success ? number.Groups[1].Value : field.Name.LocalName, field.Value);
                }).ToList())
                .ToList();
        }
    }
}

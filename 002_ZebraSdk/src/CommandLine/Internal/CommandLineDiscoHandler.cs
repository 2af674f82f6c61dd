using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using Zebra.Sdk.Printer.Discovery;

namespace Zebra.Sdk.CommandLine.Internal
{
    /// <summary>
    /// The discover command's handler: prints each printer as it is found (plain text), or all of
    /// their discovery data once discovery ends (XML or JSON).
    /// </summary>
    internal class CommandLineDiscoHandler : DiscoveryHandler
    {
        private readonly bool xml;
        private readonly bool json;
        private readonly List<DiscoveredPrinter> printers = new List<DiscoveredPrinter>();
        private volatile bool discoveryComplete;

        /// <summary>
        /// Creates a handler printing XML when <paramref name="xml"/>, else JSON when
        /// <paramref name="json"/>, else plain text.
        /// </summary>
        public CommandLineDiscoHandler(bool xml, bool json)
        {
            this.xml = xml;
            this.json = json;
        }

        /// <summary>
        /// True once discovery has finished or failed.
        /// </summary>
        public bool DiscoveryComplete
        {
            get { return discoveryComplete; }
        }

        /// <summary>
        /// Prints the printer (plain text) or keeps it for the document printed at the end.
        /// </summary>
        public void FoundPrinter(DiscoveredPrinter printer)
        {
            if (xml || json)
            {
                printers.Add(printer);
            }
            else
            {
                Console.WriteLine(printer.ToString());
            }
        }

        /// <summary>
        /// Prints the XML or JSON document of the printers found, if asked for, and ends.
        /// </summary>
        public void DiscoveryFinished()
        {
            if (xml)
            {
                // <PRINTERS><PRINTER><ADDRESS>1.2.3.4</ADDRESS>...</PRINTER>...</PRINTERS>, names made valid.
                XElement document = new XElement("PRINTERS", printers.Select(printer => new XElement("PRINTER",
                    printer.DiscoveryDataMap.Select(data => new XElement(XmlConvert.EncodeLocalName(data.Key), data.Value)))));
                Console.WriteLine(document.ToString());
            }
            else if (json)
            {
                // {"printers": [{"ADDRESS": "1.2.3.4", "MODEL": ...}, ...]}
                Dictionary<string, List<Dictionary<string, string>>> output = new Dictionary<string, List<Dictionary<string, string>>>
                {
                    { "printers", printers.ConvertAll(printer => printer.DiscoveryDataMap) }
                };
                Console.WriteLine(JsonConvert.SerializeObject(output, Newtonsoft.Json.Formatting.Indented));
            }
            discoveryComplete = true;
        }

        /// <summary>
        /// Prints the error and ends with exit code 1.
        /// </summary>
        public void DiscoveryError(String message)
        {
            Console.Error.WriteLine($"Discovery error: {message}");
            Environment.ExitCode = 1;
            discoveryComplete = true;
        }
    }
}

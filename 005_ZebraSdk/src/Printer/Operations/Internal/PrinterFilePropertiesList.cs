using System;
using System.Collections.Generic;
using System.Linq;

namespace Zebra.Sdk.Printer.Operations.Internal
{
    /// <summary>
    /// The objects of a printer's file listing, in the order listed.
    /// </summary>
    class PrinterFilePropertiesList
    {
        private readonly List<PrinterObjectProperties> properties = new List<PrinterObjectProperties>();

        public void Add(PrinterObjectProperties objectProperties)
        {
            properties.Add(objectProperties);
        }

        /// <summary>
        /// The full names ("E:LABEL.ZPL") of the listed objects.
        /// </summary>
        public String[] GetFileNamesFromProperties()
        {
            return properties.Select(p => p.FullName).ToArray();
        }
    }
}

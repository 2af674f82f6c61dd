using System;

namespace Zebra.Sdk.Printer.Operations.Internal
{
    /// <summary>
    /// One object (file) on the printer, as a file listing names it: drive, name, extension and size.
    /// </summary>
    abstract class PrinterObjectProperties
    {
        /// <summary>
        /// The drive with its colon ("E:"), or empty when the listing names no drive.
        /// </summary>
        protected String drivePrefix;
        protected String fileName;
        protected String extension;
        protected long fileSize;

        /// <summary>
        /// The name the printer knows the object by: drive, name, "." and extension, e.g. "E:LABEL.ZPL".
        /// </summary>
        public String FullName
        {
            get { return drivePrefix + fileName + "." + extension; }
        }
    }
}

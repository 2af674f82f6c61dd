using System;

namespace Zebra.Sdk.Printer.Operations.Internal
{
    /// <summary>
    /// A file as a ZPL printer's directory listing ("file.dir") gives it.
    /// </summary>
    class PrinterFilePropertiesZpl : PrinterObjectProperties
    {
        public PrinterFilePropertiesZpl(String drivePrefix, String fileName, String extension, long size)
        {
            this.drivePrefix = drivePrefix;
            this.fileName = fileName;
            this.extension = extension;
            this.fileSize = size;
        }
    }
}

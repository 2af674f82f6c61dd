/*
 * Holds one printer file's drive prefix, name, extension and size, which the constructor assigns
 * once to fields inherited from PrinterObjectProperties.
 */
using System;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Printer.Operations.Internal
{
    class PrinterFilePropertiesCisdf : PrinterObjectProperties
    {
        public PrinterFilePropertiesCisdf(String drivePrefix, String fileName, String extension, long size)
        {
            this.drivePrefix = drivePrefix;
            this.fileName = fileName;
            this.extension = extension;
            this.fileSize = size;
        }
    }
}

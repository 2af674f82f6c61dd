using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Printer.Operations.Internal
{
    /// <summary>
    /// Wraps files in the form a printer stores them from.
    /// </summary>
    internal static class FileWrapper
    {
        /// <summary>
        /// Returns the CISDF header that goes before the file's bytes: the lines "! CISDF", the name on
        /// the printer, the size in bytes and the checksum (four hex digits), each ending in CRLF.
        /// </summary>
        public static string CreateCisdfHeader(PrinterFileDescriptor descriptor)
        {
            return "! CISDF" + StringUtilities.CRLF
                + descriptor.NameOnPrinter + StringUtilities.CRLF
                + descriptor.Metadata.Size + StringUtilities.CRLF
                + descriptor.Metadata.Checksum.ToString("X4") + StringUtilities.CRLF;
        }
    }
}

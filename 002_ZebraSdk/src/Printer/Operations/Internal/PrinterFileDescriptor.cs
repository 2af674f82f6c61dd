using System;
using System.IO;

namespace Zebra.Sdk.Printer.Operations.Internal
{
    /// <summary>
    /// A file to store on the printer: its contents, the name it gets there (e.g. "E:CLIENTCERT.NRD")
    /// and the metadata of the contents. Disposing it disposes the contents stream.
    /// </summary>
    internal class PrinterFileDescriptor : IDisposable
    {
        public PrinterFileDescriptor(Stream sourceStream, string nameOnPrinter, PrinterFileMetadata metadata)
        {
            SourceStream = sourceStream;
            NameOnPrinter = nameOnPrinter;
            Metadata = metadata;
        }

        public Stream SourceStream { get; }

        public string NameOnPrinter { get; }

        public PrinterFileMetadata Metadata { get; }

        public void Dispose()
        {
            SourceStream.Dispose();
        }
    }
}

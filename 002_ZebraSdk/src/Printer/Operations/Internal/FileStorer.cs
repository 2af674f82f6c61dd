using System.Collections.Generic;
using System.IO;
using System.Text;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer.Operations.Internal
{
    /// <summary>
    /// Stores files on the printer, each as a CISDF header (<see cref="FileWrapper"/>) followed by its bytes.
    /// </summary>
    internal class FileStorer
    {
        private readonly List<PrinterFileDescriptor> fileDescriptors;
        private readonly Connection connection;

        /// <summary>
        /// Creates a storer of the files in <paramref name="fileDescriptors"/> (the caller's list, read
        /// when <see cref="Execute"/> runs) over the open <paramref name="connection"/>.
        /// </summary>
        public FileStorer(List<PrinterFileDescriptor> fileDescriptors, Connection connection)
        {
            this.fileDescriptors = fileDescriptors;
            this.connection = connection;
        }

        /// <summary>
        /// As <see cref="FileStorer(List{PrinterFileDescriptor}, Connection)"/>. Link-OS printers take the
        /// CISDF form whatever <paramref name="language"/> they are set to, so neither the language nor
        /// <paramref name="linkOsInformation"/> changes what is sent.
        /// </summary>
        public FileStorer(List<PrinterFileDescriptor> fileDescriptors, Connection connection, PrinterLanguage language, LinkOsInformation linkOsInformation)
            : this(fileDescriptors, connection)
        {
        }

        /// <summary>
        /// Stores every file of the list, in order.
        /// </summary>
        /// <exception cref="ConnectionException">If the connection is not open or the I/O fails.</exception>
        public void Execute()
        {
            foreach (PrinterFileDescriptor descriptor in fileDescriptors)
            {
                Store(descriptor, connection);
            }
        }

        /// <summary>
        /// Stores the local file <paramref name="filePath"/> under its own file name; the printer puts
        /// a name without a drive on its default drive.
        /// </summary>
        public void StoreFileOnPrinter(string filePath, Connection connection)
        {
            StoreFileOnPrinter(filePath, Path.GetFileName(filePath), connection);
        }

        /// <summary>
        /// Stores the local file <paramref name="filePath"/> as <paramref name="fileNameOnPrinter"/>.
        /// </summary>
        public void StoreFileOnPrinter(string filePath, string fileNameOnPrinter, Connection connection)
        {
            StoreFileOnPrinter(File.ReadAllBytes(filePath), fileNameOnPrinter, connection);
        }

        /// <summary>
        /// Stores <paramref name="fileContents"/> as <paramref name="fileNameOnPrinter"/>.
        /// </summary>
        public void StoreFileOnPrinter(byte[] fileContents, string fileNameOnPrinter, Connection connection)
        {
            MemoryStream contents = new MemoryStream(fileContents);
            using (PrinterFileDescriptor descriptor = new PrinterFileDescriptor(contents, fileNameOnPrinter, new PrinterFileMetadata(contents)))
            {
                Store(descriptor, connection);
            }
        }

        private static void Store(PrinterFileDescriptor descriptor, Connection connection)
        {
            MemoryStream data = new MemoryStream();
            byte[] header = Encoding.UTF8.GetBytes(FileWrapper.CreateCisdfHeader(descriptor));
            data.Write(header, 0, header.Length);
            descriptor.SourceStream.CopyTo(data);
            connection.Write(data.ToArray());
        }
    }
}

using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer.Internal
{
    /// <summary>
    /// A write-only stream into a printer connection: each write goes to the printer. The connection
    /// is opened and closed by <see cref="OpenPrinterConnection"/> and <see cref="ClosePrinterConnection"/>.
    /// </summary>
    internal class PrinterConnectionOutputStream : Stream
    {
        private readonly Connection connection;

        /// <summary>
        /// Creates a stream into the connection that <paramref name="connectionString"/> names (see
        /// <see cref="ConnectionBuilder.Build"/>).
        /// </summary>
        /// <exception cref="ConnectionException">If no connection type claims the string.</exception>
        public PrinterConnectionOutputStream(string connectionString) : this(ConnectionBuilder.Build(connectionString))
        {
        }

        /// <summary>
        /// Creates a stream into <paramref name="connection"/>.
        /// </summary>
        public PrinterConnectionOutputStream(Connection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// Opens the connection.
        /// </summary>
        public void OpenPrinterConnection()
        {
            connection.Open();
        }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        public void ClosePrinterConnection()
        {
            connection.Close();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            connection.Write(buffer, offset, count);
        }

        public override void Flush()
        {
        }

        public override bool CanRead => false;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();
    }
}

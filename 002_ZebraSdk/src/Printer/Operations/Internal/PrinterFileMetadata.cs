using System.IO;

namespace Zebra.Sdk.Printer.Operations.Internal
{
    /// <summary>
    /// The size and checksum of a file's contents, as a CISDF header (<see cref="FileWrapper"/>) carries them.
    /// </summary>
    internal class PrinterFileMetadata
    {
        /// <summary>
        /// Reads <paramref name="contents"/> (seekable) from its position to its end, then puts the
        /// position back, so the same stream can still be sent.
        /// </summary>
        public PrinterFileMetadata(Stream contents)
        {
            long start = contents.Position;
            int b;
            while ((b = contents.ReadByte()) >= 0)
            {
                Size++;
                Checksum = (Checksum + b) & 0xFFFF;
            }
            contents.Position = start;
        }

        /// <summary>
        /// The number of bytes.
        /// </summary>
        public long Size { get; }

        /// <summary>
        /// The sum of the bytes, modulo 65536.
        /// </summary>
        public int Checksum { get; }
    }
}

/*
 * Packs single bits into the bytes of the wrapped stream, most significant bit first. WriteBit
 * shifts each bit into currentByte and writes the byte once bitCount reaches 8. Write feeds every
 * bit of each byte through WriteBit, so written bytes need not fall on byte boundaries. Flush pads
 * a partial byte with 0 bits, so calling it mid-stream inserts padding; the dithering code relies
 * on this to pad each row to whole bytes.
 */
namespace Zebra.Sdk.Graphics.Internal
{
    /// <summary>
    /// A write-only stream that packs single bits, most significant bit first, into the bytes of
    /// the stream it wraps. Flush writes a partly filled byte padded with 0 bits; Dispose flushes.
    /// The wrapped stream is left open.
    /// </summary>
    internal class NaughtyBitOutputStream : Stream
    {
        private readonly Stream output;
        private int currentByte;
        private int bitCount;

        public NaughtyBitOutputStream(Stream output)
        {
            this.output = output;
        }

        /// <summary>
        /// Appends one bit.
        /// </summary>
        public void WriteBit(bool bit)
        {
            // After the bits 1, 0, 1, currentByte is 0b101 (5) and bitCount is 3.
            currentByte = (currentByte << 1) | (bit ? 1 : 0);
            if (++bitCount == 8)
            {
                output.WriteByte((byte)currentByte);
                currentByte = 0;
                bitCount = 0;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // When 3 bits are pending, each written byte is split across two output bytes.
            for (int i = offset; i < offset + count; i++)
            {
                for (int bit = 7; bit >= 0; bit--)
                {
                    WriteBit((buffer[i] & (1 << bit)) != 0);
                }
            }
        }

        public override void Flush()
        {
            if (bitCount > 0)
            {
                // Left-aligns the pending bits: with bitCount 3, currentByte 5 becomes 0b10100000
                // (160).
                output.WriteByte((byte)(currentByte << (8 - bitCount)));
                currentByte = 0;
                bitCount = 0;
            }
            output.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Flushing first writes any pending bits; the wrapped stream itself is not
                // disposed here.
                Flush();
            }
            base.Dispose(disposing);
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

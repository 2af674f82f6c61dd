using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System;
using Zebra.Sdk.Graphics.Internal;

namespace Zebra.Sdk.Graphics.Internal
{
    /// <summary>
    /// Converts PNG data to GRF data.
    /// </summary>
    class PngToGrfConverter
    {

        /// <summary>
        /// Converts PNG data to GRF data.
        /// </summary>
        /// <param name="pngData">
        /// The PNG data to convert.
        /// </param>
        /// <returns></returns>
        public static byte[] PngToGrf(Stream pngData) {
            try {
                // The PNG is copied into a seekable stream first, since Image.FromStream needs to
                // seek and the source stream may not be able to.
                using (MemoryStream memoryStream = PngStreamToMemoryStream(pngData)) {
                    using (Image image = Image.FromStream(memoryStream)) {
                        MemoryStream grfData = new MemoryStream();
                        using (NaughtyBitOutputStream grfStream = new NaughtyBitOutputStream(grfData)) {
                            // using "using" to make sure we flush out any rogue bits.
                            DitheredImageProvider.GetDitheredImage((ZebraImageInternal)ZebraImageFactory.GetImage(image), grfStream);
                            // GetDitheredImage flushes the bit stream before it returns, so the
                            // array already holds the last, partly filled byte.
                            return grfData.ToArray();
                        }
                    }
                }
            } catch (Exception e) {
                // Every failure, including image decoding errors, reaches the caller as
                // IOException with the cause kept as the inner exception.
                throw new IOException(e.Message, e);
            }
        }

        /// <summary>
        /// Converts a PNG stream to a MemoryStream.
        /// </summary>
        /// <param name="pngData">
        /// The PNG data to convert.
        /// </param>
        /// <returns></returns>
        private static MemoryStream PngStreamToMemoryStream(Stream pngData) {
            MemoryStream memoryStream = new MemoryStream();

            int curByte = 0;
            // Reads one byte at a time until end of stream; the source stream is left open and at
            // its end.
            while ((curByte = pngData.ReadByte()) != -1) {
                memoryStream.WriteByte((byte)curByte);
            }
            // make sure we reset the position so it can be read.
            memoryStream.Position = 0;
            return memoryStream;
        }
    }
}

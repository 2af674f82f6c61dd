/*
 * Turns a PNG stream into dithered GRF bytes by loading the image, wrapping it as a ZebraImage and
 * dithering it into a memory buffer through NaughtyBitOutputStream. Any failure, including an
 * unreadable image, is rethrown as IOException carrying the original message.
 */
using System.Drawing.Imaging;

namespace Zebra.Sdk.Graphics.Internal
{
    internal class PngToGrfConverter
    {
        public static byte[] PngToGrf(Stream pngData)
        {
            try
            {
                using (MemoryStream mStream = PngStreamToMemoryStream(pngData))
                using (System.Drawing.Image image = System.Drawing.Image.FromStream(mStream))
                using (MemoryStream memoryStream = new())
                using (NaughtyBitOutputStream outputStream = new(memoryStream))
                {
                    DitheredImageProvider.GetDitheredImage((ZebraImageInternal)ZebraImageFactory.GetImage(image), outputStream);
                    return memoryStream.ToArray();
                }
            }
            catch (Exception x)
            {
                throw new IOException(x.Message, x);
            }
        }

        /// <summary>
        /// Copies the rest of the input one byte at a time and rewinds to 0 so Image.FromStream
        /// reads from the start.
        /// </summary>
        private static MemoryStream PngStreamToMemoryStream(Stream pngData)
        {
            MemoryStream mStream = new();
            int bytesRead = 0;
            while ((bytesRead = pngData.ReadByte()) != -1)
            {
                mStream.WriteByte((byte)bytesRead);
            }

            mStream.Position = 0;
            return mStream;
        }
    }
}

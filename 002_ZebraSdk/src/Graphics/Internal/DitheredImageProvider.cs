namespace Zebra.Sdk.Graphics.Internal
{
    /// <summary>
    /// Turns an image into one bit a pixel, 1 for a printed (black) dot, by Floyd-Steinberg error
    /// diffusion on the pixel luminance, transparent parts counting as white.
    /// </summary>
    internal static class DitheredImageProvider
    {
        /// <summary>
        /// Writes the dithered bits, rows top to bottom, each row left to right, most significant bit
        /// first, then flushes. Into a NaughtyBitOutputStream the rows run on without padding; into
        /// any other stream each row is padded with 0 bits to whole bytes.
        /// </summary>
        public static void GetDitheredImage(ZebraImageInternal image, Stream output)
        {
            NaughtyBitOutputStream bits = output as NaughtyBitOutputStream ?? new NaughtyBitOutputStream(output);
            int width = image.Width;
            // Errors carried to this row and the next one; one extra cell on each side.
            int[] error = new int[width + 2];
            int[] nextError = new int[width + 2];
            int[] row;

            for (int y = 0; (row = image.GetRow(y)) != null; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int argb = row[x];
                    int alpha = (argb >> 24) & 0xFF;
                    int luminance = (299 * ((argb >> 16) & 0xFF) + 587 * ((argb >> 8) & 0xFF) + 114 * (argb & 0xFF)) / 1000;
                    int gray = ((luminance * alpha) + (255 * (255 - alpha))) / 255 + error[x + 1];

                    bool black = gray < 128;
                    bits.WriteBit(black);

                    int diff = gray - (black ? 0 : 255);
                    error[x + 2] += diff * 7 / 16;
                    nextError[x] += diff * 3 / 16;
                    nextError[x + 1] += diff * 5 / 16;
                    nextError[x + 2] += diff / 16;
                }

                if (bits != output)
                {
                    bits.Flush();
                }

                (error, nextError) = (nextError, error);
                Array.Clear(nextError);
            }

            bits.Flush();
        }
    }
}

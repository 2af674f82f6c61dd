/*
 * Converts GRF data, a stream of 1-bit pixels packed eight per byte with the leftmost pixel in the
 * high bit, into PNG bytes. GetImage writes the bits into a locked 1bpp indexed bitmap, and
 * ImageToByteArray saves that bitmap as PNG; GrfToPng disposes the bitmap after saving.
 */
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Zebra.Sdk.Graphics.Internal
{
    internal class GrfToPngConverter
    {
        public static byte[] GrfToPng(Stream grfData, int width, int height)
        {
#pragma warning disable CA1416 // Validate platform compatibility
            using (System.Drawing.Image image = GetImage(grfData, width, height))
            {
                return ImageToByteArray(image);
            }
#pragma warning restore CA1416 // Validate platform compatibility
        }

        private static System.Drawing.Image GetImage(Stream grfData, int width, int height)
        {
            // Source bit position inside dataByte, 0 being the high bit; it is not reset at row
            // ends, so source rows are packed back to back with no padding: with width 10, row 1
            // column 0 is the third bit of the second byte.
            int bitIndex = 0;
            BitmapData? data = null;
            System.Drawing.Image imageToReturn = new System.Drawing.Bitmap(width, height, PixelFormat.Format1bppIndexed);

            try
            {
                data = ((Bitmap)imageToReturn).LockBits(new Rectangle(0, 0, imageToReturn.Width, imageToReturn.Height),
                                                ImageLockMode.ReadWrite, imageToReturn.PixelFormat);

                byte[] imageBits = new byte[data.Height * data.Stride];

                Marshal.Copy(data.Scan0, imageBits, 0, imageBits.Length);
                byte dataByte = (byte)grfData.ReadByte();
                BitArray? bits = null;

                for (int row = 0; row < height; row++)
                {
                    for (int column = 0; column < width; column++)
                    {
                        bool bit = GetBit(dataByte, bitIndex);
                        bitIndex++;

                        // After the eighth bit the next byte is read; at end of stream ReadByte
                        // gives -1, which the cast turns into 255.
                        if (bitIndex > 7)
                        {
                            bitIndex = 0;
                            dataByte = (byte)grfData.ReadByte();
                        }

                        // If the next pixel in the image buffer is set, copy that bit into the bitmap
                        int arrayIndex = (row * data.Stride) + (column / 8);
                        bits = new BitArray(new byte[] { imageBits[arrayIndex] });

                        // BitArray holds a byte's low bit at index 0, so 7 - column % 8 addresses
                        // this column's bit; the value is inverted, so a set GRF bit becomes
                        // palette index 0.
                        bits.Set(7 - (column % 8), !bit);
                        bits.CopyTo(imageBits, arrayIndex);
                    }
                }

                Marshal.Copy(imageBits, 0, data.Scan0, imageBits.Length);
            }
            finally
            {
                if (data != null)
                {
                    ((Bitmap)imageToReturn).UnlockBits(data);
                }
            }

            return imageToReturn;
        }

        private static byte[] ImageToByteArray(System.Drawing.Image image)
        {
            using (MemoryStream ms = new())
            {
                image.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Index 0 tests the high bit: GetBit(0x80, 0) is true and GetBit(0x80, 1) is false.
        /// </summary>
        private static bool GetBit(byte b, int index)
        {
            int mask = 1 << (7 - index);
            return (b & (byte)mask) != 0;
        }
    }
}

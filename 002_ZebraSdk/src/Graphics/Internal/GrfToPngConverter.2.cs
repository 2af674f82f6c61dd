using System.Collections;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System;
using Zebra.Sdk.Graphics.Internal;

namespace Zebra.Sdk.Graphics.Internal
{
    /// <summary>
    /// Convert GRF data to PNG data.
    /// </summary>
    class GrfToPngConverter
    {

        /// <summary>
        /// Converts GRF data to Image.
        /// </summary>
        /// <param name="grfData">
        /// The GRF data to parse
        /// </param>
        /// <param name="width">
        /// The width of the GRF, in pixels
        /// </param>
        /// <param name="height">
        /// The length of the GRF, in pixels
        /// </param>
        /// <returns></returns>
        public static byte[] GrfToPng(Stream grfData, int width, int height) {
            // The intermediate bitmap is disposed once the PNG bytes have been copied out.
            byte[] retval;
            using(Image grfImage = GetImage(grfData, width, height)) {
                retval = ImageToByteArray(grfImage);
            }

            return retval;
        }

        /// <summary>
        /// Converts GRF data to an Image
        /// </summary>
        /// <param name="grfData">
        /// The GRF data to convert to an image
        /// </param>
        /// <param name="width">
        /// The width of the GRF, in pixels
        /// </param>
        /// <param name="height">
        /// The length of the GRF, in pixels
        /// </param>
        /// <returns>
        /// An Image object containing the converted GRF data.
        /// </returns>
        private static Image GetImage(Stream grfData, int width, int height) {
            int bitIndex = 0;
            BitmapData imageData = null;
            // A 1-bit indexed bitmap packs 8 pixels per byte, and each row is padded to Stride
            // bytes.
            Image image = new Bitmap(width, height, PixelFormat.Format1bppIndexed);
            try {
                imageData = ((Bitmap)image).LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadWrite, image.PixelFormat);
                byte[] scanlines = new byte[imageData.Height * imageData.Stride];
                // The locked pixels are copied out, edited in managed memory and copied back after
                // the loop.
                Marshal.Copy(imageData.Scan0, scanlines, 0, scanlines.Length);

                // ReadByte returns -1 at end of stream, which becomes 0xFF, so short data fills
                // the rest of the image with set bits rather than failing.
                byte curByte = (byte)grfData.ReadByte();
                BitArray ba = null;

                // GRF bits run across row ends with no padding: with width 10, row 1 starts at bit
                // 2 of the second byte.
                for (int j = 0; j < height; j++) {
                    for (int i = 0; i < width; i++) {
                        bool bitSet = GetBit(curByte, bitIndex++);
                        if (bitIndex > 7) {
                            bitIndex = 0;
                            curByte = (byte)grfData.ReadByte();
                        }

                        // For example, with Stride 4 the pixel at i=10, j=2 is in byte 2*4+1=9, at
                        // bit 7-2=5, counting from the least significant bit.
                        int loc = j * imageData.Stride + i / 8;
                        ba = new BitArray(new byte[] { scanlines[loc] });
                        // The value is inverted, so a set GRF bit is written as 0 in the bitmap.
                        ba.Set(7 - (i % 8), !bitSet);
                        ba.CopyTo(scanlines, loc);
                    }
                }

                Marshal.Copy(scanlines, 0, imageData.Scan0, scanlines.Length);

            } finally {
                // if exceptions are thrown, be sure to unlock bits.
                if (imageData != null) {
                    ((Bitmap)image).UnlockBits(imageData);
                }
            }

            return image;
        }

        /// <summary>
        /// Converts an Image to a byte array.
        /// </summary>
        /// <param name="image">
        /// The Image object to convert to a byte array
        /// </param>
        /// <returns>
        /// A byte array containing the Image data
        /// </returns>
        private static byte[] ImageToByteArray(Image image) {
            using (MemoryStream ms = new MemoryStream()) {
                image.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Extracts the bit at the specified index in the byte.
        /// </summary>
        /// <param name="b">
        /// Byte to extract bit from
        /// </param>
        /// <param name="index">
        /// The index to extract
        /// </param>
        /// <returns>
        /// True if bit is 1, otherwise false
        /// </returns>
        private static bool GetBit(byte b, int index) {
            // Index 0 is the most significant bit, so index 0 tests 0x80 and index 7 tests 0x01.
            int value = 1 << (7 - index);
            return (b & value) != 0;
        }
    }
}

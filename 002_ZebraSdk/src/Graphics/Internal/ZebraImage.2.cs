namespace Zebra.Sdk.Graphics.Internal
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;
    using System.Linq;
    using System.IO;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime.InteropServices;
    using Zebra.Sdk.Graphics;
    using Zebra.Sdk.Graphics.Exceptions;
    using System.Drawing.Drawing2D;

    /// <summary>
    /// A Class to create ZebraImages
    /// </summary>
    internal class ZebraImage : ZebraImageInternal, ZebraImageI, IDisposable
    {
        /// <summary>
        /// The raw image
        /// </summary>
        private Image image;

        /// <summary>
        /// The disposed value accessed when Dispose is called
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// Creates a new ZebraImage from the given Image.
        /// </summary>
        /// <param name="image">the Image to use to create a new ZebraImage.</param>
        public ZebraImage(Image image)
        {
            // A null image is rejected up front, so every other member can dereference the image
            // without checking.
            this.image = image ?? throw new ArgumentException("Image arg cannot be null");
        }

        /// <summary>
        /// Creates a new ZebraImage from the given image path.
        /// </summary>
        /// <param name="imageFilePath">The path to an image file.</param>
        public ZebraImage(String imageFilePath)
        {
            // An empty path is rejected the same way as a null one, before any file is touched.
            if (string.IsNullOrEmpty(imageFilePath))
            {
                throw new ArgumentException("Image path arg cannot be null");
            }

            try
            {
                // The file stream is disposed as soon as the Bitmap is built, so the file handle is
                // not held for the life of this object; the Bitmap reads its stream for its whole
                // life, so it gets a copy in memory.
                using (var fs = new FileStream(imageFilePath, FileMode.Open, FileAccess.Read))
                {
                    MemoryStream imageData = new MemoryStream();
                    fs.CopyTo(imageData);
                    this.image = new Bitmap(imageData);
                }
            }
            catch (Exception ex)
            {
                // Argument failures from decoding are wrapped as "Invalid image"; IO failures pass
                // through unchanged; anything else becomes an ArgumentException carrying the
                // original message.
                if (ex is ArgumentException)
                {
                    throw new ArgumentException("Invalid image", ex);
                }
                if (ex is IOException)
                {
                    throw;
                }
                throw new ArgumentException(ex.Message, ex);
            }

            if (this.image == null)
            {
                throw new IOException("Unknown image type");
            }
        }

        /// <summary>
        /// Creates a new ZebraImage from the given Stream.
        /// </summary>
        /// <param name="imageStream">The stream representing a bitmap image.</param>
        public ZebraImage(Stream imageStream)
        {
            if (imageStream == null)
            {
                throw new ArgumentException("Image stream arg cannot be null");
            }

            try
            {
                // The caller keeps ownership of the stream, which stays open after this
                // constructor returns.
                this.image = new Bitmap(imageStream);

                if (this.image == null)
                {
                    throw new IOException("Unknown image type");
                }
            }
            catch (Exception ex)
            {
                if (ex is ArgumentException)
                {
                    throw new ArgumentException("Invalid image", ex);
                }
                if (ex is IOException)
                {
                    throw;
                }
                throw new ArgumentException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns the height
        /// </summary>
        public int Height
        {
            get { return image.Height; }
        }

        /// <summary>
        /// Returns the width
        /// </summary>
        public int Width
        {
            get { return image.Width; }
        }

        /// <summary>
        /// Returns a row of pixels.
        /// </summary>
        /// <param name="rowIndex">The row index.</param>
        /// <returns>An array of the pixels within the row.</returns>
        public int[] GetRow(int rowIndex)
        {
            // Past the last row this returns null instead of throwing, so callers can read rows
            // until they get null.
            if (rowIndex >= Height)
            {
                return null;
            }
            // The buffer holds exactly one row, and the read starts at column 0 with a scan size
            // equal to the width.
            int[] rgbs = new Int32[this.Width];
            GetRGB(0, rowIndex, this.Width, 1, rgbs, 0, this.Width);
            return rgbs;
        }

        /// <summary>
        /// Returns an array of integer pixels.
        /// </summary>
        /// <param name="startX">The starting X.</param>
        /// <param name="startY">The starting Y.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="rgbArray">The array of pixels.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="scanSize">The scan size.</param>
        public void GetRGB(int startX, int startY, int width, int height, int[] rgbArray, int offset, int scanSize)
        {
            if (rgbArray == null)
            {
                // When no array is passed, a local one is built and then discarded, so the pixels
                // never reach the caller.
                rgbArray = new int[offset + (height * scanSize)];
            }

            // Each row starts writing at offset plus y times scanSize. For example, offset 0,
            // scanSize 10, width 4 puts row 1 at index 10, and indices 4 to 9 are left untouched.
            int index = 0;
            int yPoint = offset;
            for (int y = startY; y < startY + height; y++, yPoint += scanSize, index = yPoint)
            {
                for (int x = startX; x < startX + width; x++)
                {
                    // The cast assumes the image is a Bitmap, and every pixel is read through
                    // GetPixel as a packed ARGB int.
                    rgbArray[index++] = ((Bitmap)image).GetPixel(x, y).ToArgb();
                }
            }
        }

        /// <summary>
        /// Scales the image with the given width and height.
        /// </summary>
        /// <param name="width">The width to scale the image.</param>
        /// <param name="height">The height to scale the image.</param>
        /// <returns>true if image is scaled.</returns>
        public bool ScaleImage(int width, int height)
        {
            // A zero or negative size leaves the image as it is and reports false.
            if (width <= 0 || height <= 0)
            {
                return false;
            }

            // The new bitmap replaces the field, and the old image is disposed here.
            Bitmap bitmapRet = new Bitmap(width, height);
            using (Graphics graphics = Graphics.FromImage(bitmapRet))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                Rectangle rectangle = new Rectangle(0, 0, width, height);
                // The whole source image is stretched into the target rectangle, so the aspect
                // ratio can change.
                graphics.DrawImage(this.image, rectangle, 0, 0, this.image.Width, this.image.Height, GraphicsUnit.Pixel);
                this.image.Dispose();
                this.image = bitmapRet;
                return true;
            }
        }

        /// <summary>
        /// Retrieve the dithered bytes in the form of a b64 encoded png.
        /// </summary>
        /// <returns>The dithered bytes in the form of a b64 encoded png.</returns>
        public byte[] GetDitheredB64EncodedPng()
        {
            using (BinaryWriter pngEncodedBytes = new BinaryWriter(new MemoryStream()))
            {
                // Write the dithered png bytes out to the stream.
                WriteDitheredPng(pngEncodedBytes.BaseStream);
                // The Base64 text is returned as UTF-8 bytes, with no line breaks.
                return Encoding.UTF8.GetBytes(Convert.ToBase64String((pngEncodedBytes.BaseStream as MemoryStream).ToArray(), Base64FormattingOptions.None));
            }
        }

        /// <summary>
        /// Write the dithered bytes from this image into the destinationStream as a png.
        /// </summary>
        /// <param name="destinationStream">The stream to write the graphic bytes to.</param>
        public void WriteDitheredPng(Stream destinationStream)
        {
            using (BinaryWriter monochrome = new BinaryWriter(new MemoryStream()))
            {
                // The dithered output is packed 1 bit per pixel, with each row padded to whole
                // bytes.
                DitheredImageProvider.GetDitheredImage(this, monochrome.BaseStream);
                // This is the width in bytes, rounded up. For example, a width of 10 gives 1 + 1 =
                // 2 bytes per row.
                int rowWidthInBytes = (Width / 8) + ((Width % 8 == 0) ? 0 : 1);
                // A 1bpp indexed bitmap has its own stride, padded to 4 bytes, which can differ
                // from rowWidthInBytes.
                using (Image bufferedImage = new Bitmap(image.Width, image.Height, PixelFormat.Format1bppIndexed))
                {
                    // This step repacks the source rows into the destination stride. Without it,
                    // rows would shear whenever the stride and rowWidthInBytes differ.
                    this.RemovePixelPaddingFromRaster(Width, Height, monochrome.BaseStream, bufferedImage, rowWidthInBytes);

                    // Save the image to the destination stream as a png.
                    bufferedImage.Save(destinationStream, ImageFormat.Png);
                }
            }
        }

        /// <summary>
        /// Copies the raw bytes into the buffered image.
        /// </summary>
        /// <param name="width">The expected image width.</param>
        /// <param name="height">The expected image height.</param>
        /// <param name="ditheredBytes">The raw dithered bytes.</param>
        /// <param name="bufferedImage">The buffered image to copy the raw bytes into.</param>
        /// <param name="rowWidthInBytes">The row width, in bytes.</param>
        private void RemovePixelPaddingFromRaster(int width, int height, Stream ditheredBytes, Image bufferedImage, int rowWidthInBytes)
        {
            // This assumes the stream is a MemoryStream that holds the whole dithered image.
            byte[] ditheredByteArray = ((MemoryStream)ditheredBytes).ToArray();

            BitmapData destinationData = null;
            try
            {
                // Get the raster.
                destinationData = ((Bitmap)bufferedImage).LockBits(new Rectangle(0, 0, bufferedImage.Width, bufferedImage.Height), ImageLockMode.ReadWrite, bufferedImage.PixelFormat);
                // The locked raster is copied out, edited as a managed array, and copied back, so
                // the padding bytes keep their original values.
                byte[] destinationBytes = new byte[destinationData.Height * destinationData.Stride];
                Marshal.Copy(destinationData.Scan0, destinationBytes, 0, destinationBytes.Length);

                byte ditheredByte = 0;
                BitArray updatedByte = null;

                // For each row, up to the height of the graph.
                for (int rowNum = 0; rowNum < destinationData.Height; rowNum++)
                {
                    // For each pixel, up to the width of the graph.
                    for (int pixelNum = 0; pixelNum < destinationData.Width; pixelNum++)
                    {
                        // Determine the source byte from the dithered byte array.
                        ditheredByte = ditheredByteArray[rowNum * rowWidthInBytes + (pixelNum / 8)];
                        // Set the source byte value; 1 for set, 0 for not set.
                        ditheredByte = (byte)(((ditheredByte & (1 << 7 - (pixelNum % 8))) == 0) ? 0 : 1);

                        // Bits are most significant first in both buffers: pixel 0 of a byte is
                        // bit 7. For example, pixel 10 is byte 1, bit 5.
                        int destinationByteToUpdate = rowNum * destinationData.Stride + (pixelNum / 8);

                        updatedByte = new BitArray(new byte[] { destinationBytes[destinationByteToUpdate] });
                        // Update the destination.
                        updatedByte.Set(7 - (pixelNum % 8), !Convert.ToBoolean(ditheredByte));  // MSB, so index from the 'left'.
                        updatedByte.CopyTo(destinationBytes, destinationByteToUpdate);
                    }
                }
                Marshal.Copy(destinationBytes, 0, destinationData.Scan0, destinationBytes.Length);
            }
            finally
            {
                // Bits are unlocked only if the lock succeeded, even when copying throws.
                if (destinationData != null) (bufferedImage as Bitmap).UnlockBits(destinationData);
            }
        }

        /// <summary>
        /// The image is disposed only once; later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (this.image != null)
                    {
                        this.image.Dispose();
                    }
                }
                disposedValue = true;
            }
        }

        /// <summary>
        /// Releases the resources used by this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
    }
}

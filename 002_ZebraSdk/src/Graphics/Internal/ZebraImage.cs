using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text;

namespace Zebra.Sdk.Graphics.Internal
{
    /// <summary>
    /// Wraps a System.Drawing image and owns it: ScaleImage replaces it, and Dispose releases the
    /// current one.
    /// </summary>
    internal class ZebraImage : ZebraImageInternal, ZebraImageI, IDisposable
    {
        private Image image;

        public ZebraImage(Image image)
        {
            this.image = image ?? throw new ArgumentException("Image arg cannot be null");
        }

        /// <summary>
        /// An ArgumentException from opening or decoding becomes "Invalid image", an IOException
        /// such as a missing file is rethrown unchanged, and anything else is wrapped in an
        /// ArgumentException.
        /// </summary>
        public ZebraImage(string imageFilePath)
        {
            if (string.IsNullOrEmpty(imageFilePath))
            {
                throw new ArgumentException("Image path arg cannot be null");
            }

            try
            {
                // A Bitmap reads its stream for its whole life, so it gets a copy in memory and
                // the file is closed here.
                using FileStream imageFile = new(imageFilePath, FileMode.Open, FileAccess.Read);
                MemoryStream imageData = new();
                imageFile.CopyTo(imageData);
                image = new Bitmap(imageData);
            }
            catch (Exception e)
            {
                if (e is ArgumentException)
                {
                    throw new ArgumentException("Invalid image", e);
                }
                else if (e is IOException)
                {
                    throw;
                }

                throw new ArgumentException(e.Message, e);
            }

            if (image == null)
            {
                throw new IOException("Unknown image type");
            }
        }

        public ZebraImage(Stream imageStream)
        {
            if (imageStream == null)
            {
                throw new ArgumentException("Image stream arg cannot be null");
            }

            try
            {
                image = new Bitmap(imageStream);
                if (image == null)
                {
                    throw new IOException("Unknown image type");
                }
            }
            catch (Exception e)
            {
                if (e is ArgumentException)
                {
                    throw new ArgumentException("Invalid image", e);
                }
                else if (e is IOException)
                {
                    throw;
                }

                throw new ArgumentException(e.Message, e);
            }
        }

        public int Height
        {
            get
            {
                return image.Height;
            }
        }

        public int Width
        {
            get
            {
                return image.Width;
            }
        }

        /// <summary>
        /// Returns null when rowIndex is at or past Height, which callers can use as an end-of-rows
        /// signal. A negative index is not checked.
        /// </summary>
        public int[] GetRow(int rowIndex)
        {
            if (rowIndex >= Height)
            {
                return null!;
            }

            int[] row = new int[Width];
            GetRGB(0, rowIndex, Width, 1, row, 0, Width);
            return row;
        }

        /// <summary>
        /// Writes ARGB values starting at the offset. Each row then starts scanSize entries after
        /// the previous row. If rgbArray is null, a local array is allocated, but the caller never
        /// sees the result.
        /// </summary>
        public void GetRGB(int startX, int startY, int width, int height, int[] rgbArray, int offset, int scanSize)
        {
            if (rgbArray == null)
            {
                rgbArray = new int[offset + (height * scanSize)];
            }

            int srcOffset = offset;
            int destOffset = offset;

            for (int y = startY; y < startY + height; y++)
            {
                for (int x = startX; x < startX + width; x++)
                {
                    rgbArray[srcOffset++] = ((Bitmap)image).GetPixel(x, y).ToArgb();
                }

                destOffset += scanSize;
                srcOffset = destOffset;
            }
        }

        /// <summary>
        /// Resamples to the given size with bicubic interpolation. Returns false, and leaves the
        /// image unchanged, when either dimension is zero or less.
        /// </summary>
        public bool ScaleImage(int width, int height)
        {
            if (width <= 0 || height <= 0)
                return false;

            Bitmap scaledImage = new(width, height);
            using System.Drawing.Graphics graphicsObject = System.Drawing.Graphics.FromImage(scaledImage);
            graphicsObject.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            Rectangle dimensions = new(0, 0, width, height);

            graphicsObject.DrawImage(image, dimensions, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);

            // The previous image is released here and replaced.
            image.Dispose();
            this.image = scaledImage;

            return true;
        }

        /// <summary>
        /// Returns the dithered PNG as Base64 text encoded in UTF-8 bytes, with no line breaks.
        /// </summary>
        public byte[] GetDitheredB64EncodedPng()
        {
            using BinaryWriter stream = new(new MemoryStream());

            WriteDitheredPng(stream.BaseStream);

            return Encoding.UTF8.GetBytes(Convert.ToBase64String(((MemoryStream)stream.BaseStream).ToArray(), Base64FormattingOptions.None));
        }

        public void WriteDitheredPng(Stream destinationStream)
        {
            using BinaryWriter byteStream = new(new MemoryStream());

            //RIP THROUGH THE OBJECT and dither the entire thing, return our
            DitheredImageProvider.GetDitheredImage(this, byteStream.BaseStream);

            // The calc below is to figure out how many full bytes it takes to accommodate all pixels in a row plus handle the case where it might be a bit too small
            // e.g.:
            // if width = 32 pixels then the 32 pixels / 8 pixels/byte but no remainder - so 4 + no buffer = width of 4 bytes (32)
            // if width = 31 pixels then 31 pixels / 8 pixels/byte = 3 bytes with 7 pixels remainder so 3 + 1 buffer = 4 bytes (32)
            int rowWidthInBytes = (Width / 8) + ((Width % 8) != 0 ? 1 : 0);

#pragma warning disable CA1416 // Validate platform compatibility
            using Image bufferedImage = new Bitmap(image.Width, image.Height, PixelFormat.Format1bppIndexed);
            // The dithered bytes pad each row to rowWidthInBytes. This call copies them into the
            // bitmap rows, which are laid out on Stride.
            RemovePixelPaddingFromRaster(Width, Height, byteStream.BaseStream, bufferedImage, rowWidthInBytes);

            bufferedImage.Save(destinationStream, ImageFormat.Png);
#pragma warning restore CA1416 // Validate platform compatibility
        }

        private void RemovePixelPaddingFromRaster(int width, int height, Stream ditheredBytes, Image bufferedImage, int rowWidthInBytes)
        {
            byte[] imageByteStream = ((MemoryStream)ditheredBytes).ToArray();
            BitmapData? data = null;

            try
            {
                data = ((Bitmap)bufferedImage).LockBits(new Rectangle(0, 0, bufferedImage.Width, bufferedImage.Height),
                                                                 ImageLockMode.ReadWrite, bufferedImage.PixelFormat);

                byte[] imageBits = new byte[data.Height * data.Stride];

                Marshal.Copy(data.Scan0, imageBits, 0, imageBits.Length);
                byte srcBit = 0;
                BitArray? bits = null;

                // At this point the raster bits are padded out in to full bytes after converting a row to a MemoryStream.  In order to remove that padding, we
                // need to read the bits and write them to a new MemoryStream where the rows aren't padded out. (i.e. the excess empty bits at the end of a row 
                // that isn't a multiple of 8 bits will be removed)  It's not the prettiest way to do this but it does work.
                for (int row = 0; row < data.Height; row++)
                {
                    for (int column = 0; column < data.Width; column++)
                    {
                        // Source rows are rowWidthInBytes wide. For example, with width 31,
                        // rowWidthInBytes is 4, so pixel (2, 30) comes from byte 2*4 + 3 = 11, bit
                        // 7 - 6 = 1.
                        srcBit = imageByteStream[(row * rowWidthInBytes) + (column / 8)];
                        srcBit = (byte)(((srcBit & (1 << (7 - (column % 8)))) != 0) ? 1 : 0);

                        int arrayIndex = (row * data.Stride) + (column / 8);
                        bits = new BitArray(new byte[] { imageBits[arrayIndex] });

                        // As in GrfToPng, a set (black) bit becomes palette index 0, which is black.
                        bits.Set(7 - (column % 8), !Convert.ToBoolean(srcBit));
                        bits.CopyTo(imageBits, arrayIndex);
                    }
                }

                Marshal.Copy(imageBits, 0, data.Scan0, imageBits.Length);
            }
            finally
            {
                if (data != null)
                {
                    ((Bitmap)bufferedImage).UnlockBits(data);
                }
            }
        }

        #region IDisposable Implementation
        private bool disposedValue;

        /// <summary>
        /// Only the wrapped image is released. A second call does nothing because of disposedValue.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (image != null)
                    {
                        image.Dispose();
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion IDisposable Implementation
    }
}

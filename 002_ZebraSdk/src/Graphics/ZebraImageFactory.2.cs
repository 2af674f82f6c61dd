using System.Drawing;
using System.IO;
using Zebra.Sdk.Graphics.Internal;

namespace Zebra.Sdk.Graphics {
    /// <summary>
    /// Factory for retrieving Zebra images.
    /// </summary>
    /// <see cref="ZebraImageI"/>
    public class ZebraImageFactory {

        // Private constructor to enforce class as a utility class.
        private ZebraImageFactory() {
            // prevent instantiation of utility class.
        }

        /// <summary>
        /// Retrieves a ZebraImageI object from a System.Drawing.Image object.
        /// </summary>
        /// <param name="image">the image</param>
        /// <returns>a ZebraImageI object</returns>
        public static ZebraImageI GetImage(Image image) {
            // All overloads return the same ZebraImage type; PngToGrf relies on this when it casts
            // the result to ZebraImageInternal.
            return new ZebraImage(image);
        }

        /// <summary>
        /// Retrieves a ZebraImageI object from an image
        /// </summary>
        /// <param name="fullPath">full path to image file</param>
        /// <returns>a ZebraImageI object</returns>
        public static ZebraImageI GetImage(string fullPath) {
            return new ZebraImage(fullPath);
        }

        /// <summary>
        /// Retrieves a ZebraImageI object from a byte array
        /// </summary>
        /// <param name="imageData">the byte array containing the image</param>
        /// <returns>a ZebraImageI object</returns>
        public static ZebraImageI GetImage(Stream imageData) {
            return new ZebraImage(imageData);
        }
    }
}

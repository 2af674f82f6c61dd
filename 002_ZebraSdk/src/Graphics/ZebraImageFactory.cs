/*
 * Public way to create a ZebraImageI from an existing Image, a file path or a stream, each
 * forwarded to the matching ZebraImage constructor.
 */
#nullable enable
using Zebra.Sdk.Graphics.Internal;

namespace Zebra.Sdk.Graphics
{
    public class ZebraImageFactory
    {
        private ZebraImageFactory() { }

        public static ZebraImageI GetImage(System.Drawing.Image image)
        {
            return new ZebraImage(image);
        }

        public static ZebraImageI GetImage(string fullPath)
        {
            return new ZebraImage(fullPath);
        }

        public static ZebraImageI GetImage(Stream imageData)
        {
            return new ZebraImage(imageData);
        }
    }
}

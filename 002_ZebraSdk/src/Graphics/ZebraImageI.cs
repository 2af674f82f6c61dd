namespace Zebra.Sdk.Graphics
{
    /// <summary>
    /// An image that can be converted to a printer graphic; obtained from ZebraImageFactory.
    /// </summary>
    public interface ZebraImageI
    {
        /// <summary>
        /// The image width, in pixels.
        /// </summary>
        int Width { get; }

        /// <summary>
        /// The image height, in pixels.
        /// </summary>
        int Height { get; }
    }
}

namespace Zebra.Sdk.Graphics.Internal
{
    /// <summary>
    /// The pixel access that the converters need from an image.
    /// </summary>
    internal interface ZebraImageInternal : ZebraImageI
    {
        /// <summary>
        /// The ARGB pixels of a row, or null past the last row.
        /// </summary>
        int[] GetRow(int rowIndex);

        /// <summary>
        /// Resamples the image to the given size; false when either size is not positive.
        /// </summary>
        bool ScaleImage(int width, int height);
    }
}

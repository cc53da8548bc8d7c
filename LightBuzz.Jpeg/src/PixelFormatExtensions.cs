namespace LightBuzz.Jpeg
{
    /// <summary>
    /// An extension class to calculate how many bytes each pixel format is occupying.
    /// </summary>
    public static class PixelFormatExtensions
    {
        /// <summary>
        /// Calculates how many bytes each pixel format is occupying.
        /// </summary>
        /// <param name="format">The <see cref="LightBuzz.Jpeg.PixelFormat"/> of the desired image.</param>
        public static int BytesPerPixel(this PixelFormat format)
        {
            switch (format)
            {
                // Assumes one byte per channel; GRAY is the only single-channel format.
                case PixelFormat.GRAY:
                    return 1;
                case PixelFormat.RGB:
                case PixelFormat.BGR:
                    return 3;
                case PixelFormat.RGBX:
                case PixelFormat.XBGR:
                case PixelFormat.XRGB:
                case PixelFormat.RGBA:
                case PixelFormat.ABGR:
                case PixelFormat.ARGB:
                case PixelFormat.CMYK:
                // Any unlisted value, including BGRX and BGRA, falls through to 4 bytes, which is
                // correct for those two but would silently hide a new format of another size.
                default:
                    return 4;
            }
        }
    }
}

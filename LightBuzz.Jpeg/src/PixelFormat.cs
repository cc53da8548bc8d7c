namespace LightBuzz.Jpeg
{
    /// <summary>
    /// The JPEG image color pixel formats.
    /// </summary>
    public enum PixelFormat
    {
        /// <summary>
        /// These numbers go to the native codec as raw ints, so they must not be reordered or
        /// renumbered.
        /// </summary>
        RGB = 0,
        BGR = 1,       // blue first -> bitmap
        RGBX = 2,
        BGRX = 3,
        XBGR = 4,
        XRGB = 5,
        GRAY = 6,      // smallest supported pixel format
        RGBA = 7,
        BGRA = 8,      // blue first -> Texture2D
        ABGR = 9,
        ARGB = 10,
        CMYK = 11      // not supported
    }
}

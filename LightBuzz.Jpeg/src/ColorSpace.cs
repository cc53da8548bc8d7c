namespace LightBuzz.Jpeg
{
    /// <summary>
    /// The JPEG image color spaces.
    /// </summary>
    public enum ColorSpace
    {
        /// <summary>
        /// The numeric values are passed through the native interface and must stay in this order.
        /// </summary>
        RGB = 0,        // RGB color
        YCbCr = 1,      // YCbCr color
        GRAY = 2,       // grayscale color
        CMYK = 3,       // CMYK color
        YCCK = 4        // YCCKcolor
    }
}

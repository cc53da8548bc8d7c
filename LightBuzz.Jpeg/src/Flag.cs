namespace LightBuzz.Jpeg
{
    /// <summary>
    /// The JPEG image compression and decompression flags.
    /// </summary>
    public enum Flag
    {
        /// <summary>
        /// Values are distinct powers of two, so they can be combined with bitwise OR even though
        /// the enum has no Flags attribute.
        /// </summary>
        NONE = 0,
        BOTTOMUP = 2,           // Bottom-up image data (most Windows bitmaps)
        FASTUPSAMPLE = 256,     // Fast, inaccurate chrominance upsampling (1.5x+ faster decompression)
        NOREALLOC = 1024,       // Ensure that no buffer reallocations occur during compression (which can be slow) or decompression.
        FASTDCT = 2048,         // Use the fastest DCT/IDCT algorithm available.
        ACCURATEDCT = 4096      // Use the most accurate DCT/IDCT algorithm available.
    }
}

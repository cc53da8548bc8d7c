namespace LightBuzz.Jpeg
{
    /// <summary>
    /// Convenience struct containing all basic information about a JPEG image.
    /// </summary>
    public struct JpegImageInfo
    {
        /// <summary>
        /// Gets the width of this JPEG image in pixels.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Gets the height of this JPEG image in pixels.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Gets the length of a row of this JPEG image in bytes.
        /// </summary>
        public int Stride { get; set; }

        /// <summary>
        /// Gets the size of the buffer containing this JPEG image in bytes.
        /// </summary>
        public int BufferSize { get; set; }

        /// <summary>
        /// Gets the <see cref="LightBuzz.Jpeg.ColorSpace"/> of this JPEG image.
        /// </summary>
        public ColorSpace ColorSpace { get; set; }
    }
}

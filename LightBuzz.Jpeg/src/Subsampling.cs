namespace LightBuzz.Jpeg
{
    /// <summary>
    /// The subsampling options for encoding a JPEG image.
    /// </summary>
    public enum Subsampling
    {
        /// <summary>
        /// Cast to int and passed straight to the native compressor, so the numbering is fixed.
        /// </summary>
        Samp444 = 0,        // best quality, most bytes       4:4:4
        Samp422 = 1,        // medium quality, middle bytes   4:2:2
        Samp420 = 2,        // low quality, least bytes       4:2:0
        SampGray = 3,       //                                4:0:0
        Samp440 = 4,        //                                4:4:0
        /// <summary>
        /// Not a real mode; it counts the options above.
        /// </summary>
        Max
    };
}

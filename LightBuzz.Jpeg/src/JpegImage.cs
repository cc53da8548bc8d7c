using System.Collections.Generic;

namespace LightBuzz.Jpeg
{
    /// <summary>
    /// A container of JPEG images.
    /// </summary>
    public class JpegImage
    {
        #region Constants

        /// <summary>
        /// Gets the JPEG image extensions.
        /// </summary>
        public static readonly List<string> JpegFileExtensions = new List<string> { ".jpg", ".jpeg" };

        #endregion

        /// <summary>
        /// Gets or sets the general information of the current JPEG image.
        /// </summary>
        public JpegImageInfo Info { get; set; }

        /// <summary>
        /// Gets or sets the pixel format of the current JPEG image.
        /// </summary>
        /// <remarks>
        /// Use this property to define the color chanels of the JPEG image.
        /// </remarks>
        public PixelFormat PixelFormat { get; set; }

        /// <summary>
        /// Gets or sets the extra option flags.
        /// </summary>
        /// <see cref="Flag"/>
        public Flag Flag { get; set; }

        /// <summary>
        /// The actual bitmap data of this JPEG image.
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// Nothing is initialized here: Info is a zeroed struct, Data is null, PixelFormat defaults
        /// to RGB and Flag to NONE until set.
        /// </summary>
        public JpegImage() { }
    }
}

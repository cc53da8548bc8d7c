using UnityEngine;

namespace LightBuzz.Jpeg
{
    /// <summary>
    /// Convenience methods to encode Unity textures to JPEG.
    /// </summary>
    public static class JpegExtensions
    {
        #region Members

        /// <summary>
        /// One encoder is shared by every call through these extensions, so concurrent calls from
        /// several threads share its state.
        /// </summary>
        static JpegEncoder _encoder;

        #endregion

        /// <summary>
        /// Runs once, on first use of the class, so the encoder is created lazily and lives for the
        /// rest of the process.
        /// </summary>
        static JpegExtensions()
        {
            _encoder = new JpegEncoder();
        }

        /// <summary>
        /// Encodes a Texture2D to JPEG.
        /// </summary>
        /// <param name="texture">The texture to encode.</param>
        /// <param name="quality">The JPEG quality (1 - 100).</param>
        /// <param name="flags">A list of encoding options.</param>
        public static byte[] EncodeToJPGFast(this Texture2D texture, int quality, Flag flags)
        {
            // A null texture yields null rather than an exception, so callers must check the
            // result.
            if (texture == null) return null;

            // Unlisted texture formats are mapped to RGB, so their raw bytes may be misread if
            // their layout or size differs.
            var format = texture.format.ToPixelFormat();

            // Subsampling is fixed at 4:2:0 here; the raw data must be uncompressed for its size
            // to match width * height * bytes per pixel.
            return _encoder.Encode(texture.GetRawTextureData(), texture.width, texture.height, quality, format, flags, Subsampling.Samp420);
        }

        /// <summary>
        /// Encodes a Texture2D to JPEG.
        /// </summary>
        /// <param name="texture">The texture to encode.</param>
        /// <param name="quality">The JPEG quality (0.0 - 1.0).</param>
        /// <param name="flags">A list of encoding options.</param>
        public static byte[] EncodeToJPGFast(this Texture2D texture, float quality, Flag flags)
        {
            // Truncates rather than rounds: 0.756 becomes 75, and values below 0.01 become 0,
            // outside the documented 1 - 100 range.
            return EncodeToJPGFast(texture, (int)(quality * 100), flags);
        }

        /// <summary>
        /// Encodes a Texture2D to JPEG.
        /// </summary>
        /// <param name="texture">The texture to encode.</param>
        /// <param name="quality">The JPEG quality (1 - 100).</param>
        public static byte[] EncodeToJPGFast(this Texture2D texture, int quality)
        {
            // BOTTOMUP is the default because Unity stores texture rows from the bottom up;
            // without it the JPEG would come out flipped vertically.
            return EncodeToJPGFast(texture, quality, Flag.BOTTOMUP);
        }

        /// <summary>
        /// Encodes a Texture2D to JPEG.
        /// </summary>
        /// <param name="texture">The texture to encode.</param>
        /// <param name="quality">The JPEG quality (0.0 - 1.0).</param>
        public static byte[] EncodeToJPGFast(this Texture2D texture, float quality)
        {
            return EncodeToJPGFast(texture, (int)(quality * 100), Flag.BOTTOMUP);
        }

        /// <summary>
        /// Encodes a Texture2D to JPEG using 75% quality.
        /// </summary>
        /// <param name="texture">The texture to encode.</param>
        public static byte[] EncodeToJPGFast(this Texture2D texture)
        {
            return EncodeToJPGFast(texture, 75, Flag.BOTTOMUP);
        }

        /// <summary>
        /// Converts a Unity TextureFormat to a PixelFormat.
        /// </summary>
        /// <param name="format">The <see cref="UnityEngine.TextureFormat"/> of the desired image.</param>
        public static PixelFormat ToPixelFormat(this TextureFormat format)
        {
            switch (format)
            {
                case TextureFormat.RGB24: return PixelFormat.RGB;
                case TextureFormat.ARGB32: return PixelFormat.ARGB;
                case TextureFormat.BGRA32: return PixelFormat.BGRA;
                case TextureFormat.RGBA32: return PixelFormat.RGBA;
                case TextureFormat.Alpha8: return PixelFormat.GRAY;
                // Formats not listed here are treated as RGB.
                default: return PixelFormat.RGB;
            }
        }
    }
}

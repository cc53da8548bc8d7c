using System;

namespace LightBuzz.Jpeg
{
    /// <summary>
    /// An exception for when an error has occured encoding or decoding a JPEG image.
    /// </summary>
    /// <remarks>
    /// This class extends <see cref="System.Exception"/>.
    /// </remarks>
    public class JpegException : Exception
    {
        #region Constants

        /// <summary>
        /// These messages are internal, so only code in this assembly can raise a JpegException
        /// with them; the constructor is internal for the same reason.
        /// </summary>
        internal const string InvalidPlatform = "Invalid platform!";
        internal const string InvalidFileExtension = "Invalid file extension! Should be JPG or JPEG.";
        internal const string FileNotFound = "File not found!";
        internal const string NullArray = "NULL bitmap array!";
        internal const string InvalidArray = "Invalid bitmap array!";
        /// <summary>
        /// Width and height must both be positive; zero counts as invalid just like a negative
        /// value.
        /// </summary>
        internal const string InvalidWidth = "Width is zero or negative!";
        internal const string InvalidHeight = "Height is zero or negative!";
        /// <summary>
        /// Expected length is width * height * bytes per pixel, e.g. 640 x 480 RGBA needs 640 * 480
        /// * 4 = 1,228,800 bytes.
        /// </summary>
        internal const string InvalidArraySize = "Invalid bitmap array size! Should be width x height x channels.";

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="JpegException"/> class with the specified message.
        /// </summary>
        /// <param name="message">The message of the exception.</param>
        internal JpegException(string message) : base(message)
        {
        }

        #endregion
    }
}

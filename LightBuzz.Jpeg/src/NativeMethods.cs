using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace LightBuzz.Jpeg
{
    /// <summary>
    /// Every entry point here resolves against the same native library, so it must ship for each
    /// platform the project targets.
    /// </summary>
    internal static class NativeMethods
    {
        const string DllName = "lightbuzz_jpeg";

        /// <summary>
        /// Duplicates the sizes returned by BytesPerPixel; both tables must change together when a
        /// format is added.
        /// </summary>
        internal static readonly Dictionary<PixelFormat, int> PixelSizes = new Dictionary<PixelFormat, int>
        {
            { PixelFormat.RGB, 3 },
            { PixelFormat.BGR, 3 },
            { PixelFormat.RGBX, 4 },
            { PixelFormat.BGRX, 4 },
            { PixelFormat.XBGR, 4 },
            { PixelFormat.XRGB, 4 },
            { PixelFormat.GRAY, 1 },
            { PixelFormat.RGBA, 4 },
            { PixelFormat.BGRA, 4 },
            { PixelFormat.ABGR, 4 },
            { PixelFormat.ARGB, 4 },
            { PixelFormat.CMYK, 4 }
        };

        /// <summary>
        /// Create a compressor instance.
        /// </summary>
        [DllImport(DllName)]
        internal static extern System.IntPtr LB_tjInitCompress();

        /// <summary>
        /// Create the JPEG image from the source raw image in the given pixel format.
        /// </summary>
        [DllImport(DllName)]
        internal static extern int LB_tjCompress2(
            System.IntPtr jpegCompressor,
            IntPtr srcImage, int width, int pitch, int height,
            int pixelformat, ref System.IntPtr compressedimage,
            ref ulong outputsize, int subsamp, int quality, int flags);

        /// <summary>
        /// Create a decompressor instance.
        /// </summary>
        [DllImport(DllName)]
        internal static extern System.IntPtr LB_tjInitDecompress();

        /// <summary>
        /// Retrieve information about the source JPEG image.
        /// PLATFORM - x86
        /// </summary>
        [DllImport(DllName, EntryPoint = "LB_tjDecompressHeader3")]
        internal static extern int LB_tjDecompressHeader3_x86(
                    System.IntPtr jpegDecompressor,
                    System.IntPtr jpegBuf, uint jpegSize,
                    out int width, out int height,
                    out int jpegSubsamp, out int jpegColorspace);


        /// <summary>
        /// Retrieve information about the source JPEG image.
        /// PLATFORM - x64
        /// </summary>
        [DllImport(DllName, EntryPoint = "LB_tjDecompressHeader3")]
        internal static extern int LB_tjDecompressHeader3_x64(
                    System.IntPtr jpegDecompressor,
                    System.IntPtr jpegBuf, ulong jpegSize,
                    out int width, out int height,
                    out int jpegSubsamp, out int jpegColorspace);


        /// <summary>
        /// Decompress a JPEG image into a raw image in the given pixel format.
        /// PLATFORM - x86
        /// </summary>
        [DllImport(DllName, EntryPoint = "LB_tjDecompress2")]
        internal static extern int LB_tjDecompress2_x86(
            System.IntPtr jpegDecompressor,
            System.IntPtr jpegBuf, uint jpegSize,
            System.IntPtr dstBuf, int width, int pitch, int height,
            int pixelFormat, int flags);


        /// <summary>
        /// Decompress a JPEG image into a raw image in the given pixel format.
        /// PLATFORM - x64
        /// </summary>
        [DllImport(DllName, EntryPoint = "LB_tjDecompress2")]
        internal static extern int LB_tjDecompress2_x64(
            System.IntPtr jpegDecompressor,
            System.IntPtr jpegBuf, ulong jpegSize,
            System.IntPtr dstBuf, int width, int pitch, int height,
            int pixelFormat, int flags);


        /// <summary>
        /// Release a memory buffer.
        /// </summary>
        [DllImport(DllName)]
        internal static extern void LB_tjFree(System.IntPtr buffer);


        /// <summary>
        /// Destroy a compressor/decompressor instance.
        /// </summary>
        [DllImport(DllName)]
        internal static extern void LB_tjDestroy(
                     System.IntPtr jpegCompressor);

        /// <summary>
        /// Retrieve the most recent error message.
        /// </summary>
        [DllImport(DllName)]
        internal static extern string LB_tjGetErrorStr();
    }
}

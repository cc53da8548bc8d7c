/*
 * Decompresses JPEG data through a native decompressor handle, which the constructor creates and
 * Dispose or the finalizer releases. Each decode first checks the first four bytes and pins the
 * input. It then asks the native header reader for width, height and color space, and sizes an
 * output buffer from the padded row stride. The native decompressor then fills that buffer. The
 * array overloads either reuse a buffer held by the decoder or fill one the caller supplies, and
 * the other overloads call into them after reading a file or unpacking the result.
 */
using System;
using System.IO;
using System.Linq;

namespace LightBuzz.Jpeg
{
    /// <summary>
    /// Provides decompression of JPEG images in memory or disc.
    /// </summary>
    public class JpegDecoder : IDisposable
    {
        /// <summary>
        /// Output buffer kept between calls and reallocated only when the needed size changes;
        /// JpegImage.Data returned by Decode is this same array, so a later decode overwrites an
        /// earlier result.
        /// </summary>
        private byte[] _buffer;

        /// <summary>
        /// Native decompressor handle; it is zero once Dispose has run.
        /// </summary>
        private IntPtr m_DecompressorHandle = IntPtr.Zero;
        public JpegDecoder()
        {
            if (m_DecompressorHandle == IntPtr.Zero)
            {
                m_DecompressorHandle = NativeMethods.LB_tjInitDecompress();
            }
        }
        /// <summary>
        /// Releases the native handle if Dispose was never called; repeat calls do nothing because
        /// Dispose zeroes the handle.
        /// </summary>
        ~JpegDecoder()
        {
            Dispose();
        }
        private int Pad(int width)
        {
            // Rounds up to the next multiple of 4, e.g. 13 becomes 16.
            return (width + (4 - 1)) & (~(4 - 1));
        }

        private bool IsValidHeader(byte[] compressedData)
        {
            if (compressedData == null) { throw new JpegException("NULL bitmap array!"); }
            // BitConverter reads these byte pairs in machine byte order, so on a little-endian
            // machine bytes FF D8 give 0xD8FF.
            byte[] startbytes = new byte[] { compressedData[0], compressedData[1] };
            byte[] nextMarkerBytes = new byte[] { compressedData[2], compressedData[3] };
            ushort startOfImage = BitConverter.ToUInt16(startbytes, 0);
            ushort nextMarker = BitConverter.ToUInt16(nextMarkerBytes, 0);
            // The second pair must start with FF and its second byte must have its top three bits
            // set: FF D8 FF E1 passes (0xE1FF & 0xE0FF = 0xE0FF), while FF D8 FF DB fails
            // (0xC0FF).
            return startOfImage == 0xD8FF && ((nextMarker & 0xE0FF) == 0xE0FF);

        }
        public void GetImageInfo(IntPtr jpegBuffer, ulong jpegBufferSize, PixelFormat destinationFormat, out int width, out int height, out int stride, out int bufferSize, out int colorSpace)
        {

            int subsampling;
            int ret;

            // Chooses the native entry point by pointer size; the 32-bit one takes the data length
            // as uint.
            switch (IntPtr.Size)
            {
                case 4:
                    ret = NativeMethods.LB_tjDecompressHeader3_x86(m_DecompressorHandle, jpegBuffer, (uint)jpegBufferSize, out width, out height, out subsampling, out colorSpace);
                    break;
                case 8:
                    ret = NativeMethods.LB_tjDecompressHeader3_x64(m_DecompressorHandle, jpegBuffer, jpegBufferSize, out width, out height, out subsampling, out colorSpace);
                    break;
                default:
                    throw new JpegException("Invalid platform!");
            }
            if (ret == -1)
            {
                stride = 0;
                bufferSize = 0;
                throw new JpegException(NativeMethods.LB_tjGetErrorStr());
            }
            // Computed in long so large dimensions cannot overflow before the range check.
            // Example: width 5 at 3 bytes per pixel gives 15 bytes, rounded up to a 16-byte
            // stride, and height 10 then needs 160 bytes.
            long rowBytes = (long)width * NativeMethods.PixelSizes[destinationFormat];
            long paddedStride = (rowBytes + (4 - 1)) & (~(long)(4 - 1));
            long totalSize = paddedStride * height;
            // Rejects non-positive dimensions and any stride or total that does not fit in an int,
            // since both become array sizes and native arguments.
            if (width <= 0 || height <= 0 || paddedStride > int.MaxValue || totalSize > int.MaxValue)
            {
                stride = 0;
                bufferSize = 0;
                throw new JpegException("Invalid image dimensions!");
            }
            stride = (int)paddedStride;
            bufferSize = (int)totalSize;
        }
        /// <summary>
        /// Wraps the out-parameter overload in a JpegImageInfo, casting the native color space code
        /// to ColorSpace.
        /// </summary>
        public JpegImageInfo GetImageInfo(IntPtr jpegBuffer, ulong jpegBufferSize, PixelFormat destinationFormat)
        {
            int width;
            int height;
            int stride;
            int bufferSize;
            int colorSpace;
            this.GetImageInfo(jpegBuffer, jpegBufferSize, destinationFormat, out width, out height, out stride, out bufferSize, out colorSpace);
            return new JpegImageInfo()
            {
                Width = width,
                Height = height,
                Stride = stride,
                BufferSize = bufferSize,
                ColorSpace = (ColorSpace)colorSpace
            };
        }
        public byte[] Decode(byte[] compressedData, PixelFormat destinationFormat, Flag flag, out int width, out int height)
        {
            // A null result means the decode failed inside its try block, and the dimensions are
            // then reported as 0.
            var result = Decode(compressedData, destinationFormat, flag);
            if (result == null)
            {
                width = 0;
                height = 0;
                return null;
            }
            width = result.Info.Width;
            height = result.Info.Height;
            return result.Data;

        }
        /// <summary>
        /// Decodes to RGBA rows stored bottom-up and discards the dimensions; it returns null when
        /// decoding fails, while a bad header still throws.
        /// </summary>
        public byte[] Decode(byte[] compressedData)
        {
            int width;
            int height;
            return Decode(compressedData, PixelFormat.RGBA, Flag.BOTTOMUP, out width, out height);
        }
        public JpegImage Decode(string path, PixelFormat destinationFormat, Flag flag)
        {
            // Only the extension is checked, lowercased so that upper- and lower-case names match;
            // the whole file is then read into memory.
            var extension = Path.GetExtension(path);
            if (!JpegImage.JpegFileExtensions.Contains(extension.ToLowerInvariant()))
            {
                throw new JpegException("Invalid file extension! Should be JPG or JPEG.");
            }

            if (!File.Exists(path))
            {
                throw new FileNotFoundException("File not found!", path);
            }
            var bytes = File.ReadAllBytes(path);
            return Decode(bytes, destinationFormat, flag);
        }
        public unsafe JpegImage Decode(byte[] compressedData, PixelFormat destinationFormat, Flag flag)
        {
            // Header validation runs outside the try block, so a bad or null array throws instead
            // of returning null.
            if (!IsValidHeader(compressedData))
            {
                throw new JpegException("Invalid bitmap array!");
            }
            var jpegSize = (ulong)compressedData.Length;
            // Any exception from here on, including invalid dimensions and native header errors,
            // is caught and turned into a null result.
            try
            {
                // Pinning keeps the managed arrays from moving while native code holds their
                // addresses.
                fixed (byte* pJpegSrc = compressedData)
                {
                    var info = GetImageInfo((IntPtr)pJpegSrc, jpegSize, destinationFormat);
                    // Switching to a format with fewer bytes per pixel changes the size and so
                    // forces a new array.
                    if (_buffer == null || _buffer.Length != info.BufferSize) { _buffer = new byte[info.BufferSize]; }
                    fixed (byte* pRawDst = _buffer)
                    {
                        switch (IntPtr.Size)
                        {
                            case 4:
                                NativeMethods.LB_tjDecompress2_x86(m_DecompressorHandle, (IntPtr)pJpegSrc, (uint)jpegSize, (IntPtr)pRawDst, info.Width, info.Stride, info.Height, (int)destinationFormat, (int)flag);
                                break;
                            case 8:
                                NativeMethods.LB_tjDecompress2_x64(m_DecompressorHandle, (IntPtr)pJpegSrc, jpegSize, (IntPtr)pRawDst, info.Width, info.Stride, info.Height, (int)destinationFormat, (int)flag);
                                break;
                            default:
                                throw new JpegException("Invalid platform!");
                        }
                    }
                    return new JpegImage()
                    {
                        Info = info,
                        Flag = flag,
                        PixelFormat = destinationFormat,
                        Data = _buffer
                    };
                }
            }
            catch 
            {
                return null;
            }
        }

        /// <summary>
        /// Decodes into a buffer the caller owns and returns the byte count written, or 0 when
        /// decoding fails after the header check.
        /// </summary>
        public unsafe int Decode(byte[] compressedData, PixelFormat destinationFormat, Flag flag, ref byte[] buffer, bool autosize = true)
        {
            if (!IsValidHeader(compressedData))
            {
                throw new JpegException("Invalid bitmap array!");
            }
            var jpegSize = (ulong)compressedData.Length;
            try
            {
                fixed (byte* pJpegSrc = compressedData)
                {
                    int width;
                    int height;
                    int stride;
                    int bufferSize;
                    int colorSpace;
                    GetImageInfo((IntPtr)pJpegSrc, jpegSize, destinationFormat, out width, out height, out stride, out bufferSize, out colorSpace);
                    // Since && binds tighter than ||, a null buffer is always allocated. A
                    // non-null one is replaced only when autosize is true and its length differs.
                    // With autosize false, a larger buffer is kept and only its first bufferSize
                    // bytes are written.
                    if (buffer == null || buffer.Length != bufferSize && autosize) { buffer = new byte[bufferSize]; }
                    if (buffer.Length < bufferSize)
                    {
                        // This exception is caught below, so an undersized buffer yields a return
                        // value of 0.
                        throw new JpegException("Buffer is too small for the decoded image!");
                    }
                    fixed (byte* pRawDst = buffer)
                    {
                        switch (IntPtr.Size)
                        {
                            case 4:
                                NativeMethods.LB_tjDecompress2_x86(m_DecompressorHandle, (IntPtr)pJpegSrc, (uint)jpegSize, (IntPtr)pRawDst, width, stride, height, (int)destinationFormat, (int)flag);
                                break;
                            case 8:
                                NativeMethods.LB_tjDecompress2_x64(m_DecompressorHandle, (IntPtr)pJpegSrc, jpegSize, (IntPtr)pRawDst, width, stride, height, (int)destinationFormat, (int)flag);
                                break;
                            default:
                                throw new JpegException("Invalid platform!");
                        }
                    }
                    return bufferSize;
                }
            }
            catch 
            {
                return 0;
            }
        }

        //Dispose of the handle
        public void Dispose()
        {
            // Zeroing the handle after destroying it keeps later calls, including the finalizer,
            // from destroying it twice.
            if (m_DecompressorHandle != IntPtr.Zero)
            {
                NativeMethods.LB_tjDestroy(m_DecompressorHandle);
                m_DecompressorHandle = IntPtr.Zero;
            }
        }

    }
}

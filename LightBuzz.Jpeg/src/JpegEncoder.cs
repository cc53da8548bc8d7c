/*
 * Compresses raw pixel arrays to JPEG bytes through a native compressor handle, which the
 * constructor creates and Dispose or the finalizer releases. The integer-quality Encode validates
 * the input and pins it, and the native library allocates the compressed output. Encode copies
 * that output into a managed array and frees the native memory. The float overload only rescales
 * quality and forwards.
 */
using System;
using System.Runtime.InteropServices;

namespace LightBuzz.Jpeg
{
    /// <summary>
    /// Provides compression of JPEG images in memory.
    /// </summary>
    public class JpegEncoder : IDisposable
    {
        private IntPtr m_CompressorHandle = IntPtr.Zero;
        public JpegEncoder()
        {
            if (m_CompressorHandle == IntPtr.Zero)
            {
                m_CompressorHandle = NativeMethods.LB_tjInitCompress();
            }
        }
        ~JpegEncoder()
        {
            Dispose();
        }
        //Default Encoder
        public unsafe byte[] Encode(byte[] bitmap, int width, int height, int quality = 75, PixelFormat format = PixelFormat.RGBA, 
            Flag flag = Flag.BOTTOMUP, Subsampling subsampling = Subsampling.Samp420)
        {
            // Once disposed, the encoder returns null instead of calling native code.
            if (m_CompressorHandle == IntPtr.Zero) { return null; }
            if (bitmap == null) { throw new JpegException("NULL bitmap array!"); }
            if (width < 0) { throw new JpegException("Width is zero or negative!"); }
            if (height < 0) { throw new JpegException("Height is zero or negative!"); }
            // Requires tightly packed pixels, e.g. 640x480 at 4 bytes per pixel must be exactly
            // 1,228,800 bytes.
            if (bitmap.Length != (width * height * format.BytesPerPixel())){
                throw new JpegException("Invalid bitmap array size! Should be width x height x channels.");
            }
            // Quality outside 0..100 is clamped rather than rejected.
            if(quality < 0) { quality = 0; }
            if(quality > 100) { quality = 100; }
            IntPtr ptrJpegBytes = IntPtr.Zero;
            try
            {
                fixed (byte* p = bitmap)
                {

                    ulong unJpegSize = 0;
                    // The native call allocates the compressed output and reports it through
                    // ptrJpegBytes and unJpegSize.
                    var ret = NativeMethods.LB_tjCompress2(m_CompressorHandle, (IntPtr)p, width, 0, height, (int)format,
                      ref ptrJpegBytes, ref unJpegSize, (int)subsampling, quality, (int)flag);
                    if (ret == -1)
                    {
                        return null;
                    }
                    byte[] jpeg = new byte[unJpegSize];
                    Marshal.Copy(ptrJpegBytes, jpeg, 0, (int)unJpegSize);
                    return jpeg;
                }
            }
            catch 
            { 
                return null; 
            }
            finally
            {
                // Runs on every path, failures included, so the native output is released after
                // copying; ptrJpegBytes stays zero if nothing was allocated.
                NativeMethods.LB_tjFree(ptrJpegBytes);
            }
            
        }
        public byte[] Encode(byte[] bitmap, int width, int height, float quality = 0.75f, PixelFormat format = PixelFormat.RGBA, Flag flag = Flag.BOTTOMUP, Subsampling subsampling = Subsampling.Samp420)
        {
            // Scales 0..1 to 0..100 with truncation, e.g. 0.75 gives 75 and 0.999 gives 99; values
            // beyond that range are then clamped.
            return Encode(bitmap, width, height, (int)(quality * 100f), format, flag, subsampling);
        }
        public void Dispose()
        {
            // Zeroing the handle makes repeat calls and the finalizer skip the destroy.
            if (m_CompressorHandle != IntPtr.Zero)
            {
                NativeMethods.LB_tjDestroy(m_CompressorHandle);
                m_CompressorHandle = IntPtr.Zero;
            }
        }
    }


}

/* Stand-in for the native library lightbuzz_jpeg that LightBuzz.Jpeg calls (NativeMethods.cs).
   Each LB_tj* function hands the call on to libturbojpeg (Debian's libturbojpeg0-dev). */
#include <stdlib.h>
#include <string.h>
#include <turbojpeg.h>

tjhandle LB_tjInitCompress(void) { return tjInitCompress(); }
tjhandle LB_tjInitDecompress(void) { return tjInitDecompress(); }

int LB_tjCompress2(tjhandle handle, const unsigned char *src, int width, int pitch, int height, int pixelFormat,
                   unsigned char **jpegBuf, unsigned long *jpegSize, int subsamp, int quality, int flags)
{
    return tjCompress2(handle, src, width, pitch, height, pixelFormat, jpegBuf, jpegSize, subsamp, quality, flags);
}

int LB_tjDecompressHeader3(tjhandle handle, const unsigned char *jpegBuf, unsigned long jpegSize,
                           int *width, int *height, int *subsamp, int *colorspace)
{
    return tjDecompressHeader3(handle, jpegBuf, jpegSize, width, height, subsamp, colorspace);
}

int LB_tjDecompress2(tjhandle handle, const unsigned char *jpegBuf, unsigned long jpegSize, unsigned char *dst,
                     int width, int pitch, int height, int pixelFormat, int flags)
{
    return tjDecompress2(handle, jpegBuf, jpegSize, dst, width, pitch, height, pixelFormat, flags);
}

void LB_tjFree(unsigned char *buffer) { tjFree(buffer); }
void LB_tjDestroy(tjhandle handle) { tjDestroy(handle); }

/* The .NET marshaller frees a returned string with free(), so hand it a copy. */
char *LB_tjGetErrorStr(void) { return strdup(tjGetErrorStr()); }

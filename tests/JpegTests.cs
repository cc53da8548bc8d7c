/*
 * Checks the LightBuzz JPEG encoder and decoder. A flat-colour RGB bitmap is encoded at quality 95
 * and decoded back to the same size, with each byte within 8 of the input. Rows come out top-first
 * unless BOTTOMUP is asked for. A wrong-sized bitmap or a non-JPEG buffer is refused.
 */
using System;
using LightBuzz.Jpeg;
using Xunit;

public class JpegTests
{
    [Fact]
    public void EncodedImageDecodesToSameSizeAndClosePixels()
    {
        int width = 40, height = 24;
        byte[] pixels = new byte[width * height * 3];
        // i % 3 picks the channel, so every pixel is (200, 100, 50); one flat colour survives
        // lossy coding closely.
        for (int i = 0; i < pixels.Length; i++) pixels[i] = (byte)(i % 3 == 0 ? 200 : i % 3 == 1 ? 100 : 50);
        byte[] jpeg;
        using (var encoder = new JpegEncoder()) jpeg = encoder.Encode(pixels, width, height, 95, PixelFormat.RGB, Flag.NONE);
        Assert.NotNull(jpeg);
        using (var decoder = new JpegDecoder())
        {
            JpegImage image = decoder.Decode(jpeg, PixelFormat.RGB, Flag.NONE);
            Assert.Equal(width, image.Info.Width);
            Assert.Equal(height, image.Info.Height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width * 3; x++)
                    Assert.InRange(Math.Abs(image.Data[y * image.Info.Stride + x] - pixels[y * width * 3 + x]), 0, 8);
        }
    }

    [Fact]
    public void RowsDecodeInTheOrderTheFlagAsks()
    {
        int width = 16, height = 16;
        byte[] pixels = new byte[width * height * 3];
        // Row y gets brightness y * 16, from 0 on row 0 up to 240 on row 15, so the first output
        // byte tells which row came first.
        for (int i = 0; i < pixels.Length; i++) pixels[i] = (byte)(i / (width * 3) * 16);
        byte[] jpeg;
        using (var encoder = new JpegEncoder()) jpeg = encoder.Encode(pixels, width, height, 95, PixelFormat.RGB, Flag.NONE);
        using (var decoder = new JpegDecoder())
        {
            JpegImage image = decoder.Decode(jpeg, PixelFormat.RGB, Flag.NONE);
            Assert.InRange(image.Data[0], 0, 8);
            byte[] buffer = null;
            decoder.Decode(jpeg, PixelFormat.RGB, Flag.NONE, ref buffer);
            Assert.InRange(buffer[0], 0, 8);
            // Bottom-up, the first byte comes from row 15 (240), hence the range 232 to 248.
            Assert.InRange(decoder.Decode(jpeg, PixelFormat.RGB, Flag.BOTTOMUP).Data[0], 232, 248);
        }
    }

    [Fact]
    public void WrongBitmapSizeIsRefused()
    {
        using (var encoder = new JpegEncoder())
            Assert.Throws<JpegException>(() => encoder.Encode(new byte[10], 4, 2, 75, PixelFormat.RGB));
    }

    [Fact]
    public void BufferThatIsNotJpegIsRefused()
    {
        using (var decoder = new JpegDecoder())
        {
            Assert.Throws<JpegException>(() => decoder.Decode(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, PixelFormat.RGB, Flag.NONE));
            // A JPEG start whose header cannot be read decodes to nothing, also through the overload that gives the size.
            Assert.Null(decoder.Decode(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 0, 0, 0 }));
        }
    }
}

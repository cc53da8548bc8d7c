/*
 * Round-trips a 64 by 32 RGB image through a quality-90 JPEG file. The printed size comes from the
 * decoded image's Info.
 */
using System;
using System.IO;
using LightBuzz.Jpeg;

// Encodes a small gradient to a JPEG file, decodes it back and prints its size.
class Program
{
    static void Main(string[] args)
    {
        string path = args.Length > 0 ? args[0] : "example.jpg";
        int width = 64, height = 32;
        byte[] pixels = new byte[width * height * 3];
        for (int i = 0; i < width * height; i++)
        {
            // Red is the column times 4 and green is the row times 8. Pixel 70, for example, is
            // row 1, column 6, giving red 24 and green 8. The maxima, 252 and 248, fit in a byte.
            pixels[i * 3] = (byte)(i % width * 4);
            pixels[i * 3 + 1] = (byte)(i / width * 8);
            pixels[i * 3 + 2] = 128;
        }
        using (var encoder = new JpegEncoder())
        {
            File.WriteAllBytes(path, encoder.Encode(pixels, width, height, 90, PixelFormat.RGB));
        }
        using (var decoder = new JpegDecoder())
        {
            JpegImage image = decoder.Decode(File.ReadAllBytes(path), PixelFormat.RGB, Flag.NONE);
            Console.WriteLine($"{path}: {image.Info.Width}x{image.Info.Height}");
        }
    }
}

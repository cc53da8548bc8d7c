// Stand-in for the engine's textures (UnityEngine.Texture, Texture2D, RenderTexture, Sprite, ImageConversion, ScreenCapture): holds pixels, draws nothing.
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, BGRA32 = 14 }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public TextureFormat format { get; private set; }
        byte[] data;

        /// <summary>
        /// This constructor makes no mip chain, unlike Unity, where the two-argument constructor
        /// creates one.
        /// </summary>
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            data = new byte[width * height * BytesPerPixel(format)];
        }

        static int BytesPerPixel(TextureFormat format)
        {
            return format == TextureFormat.Alpha8 ? 1 : format == TextureFormat.RGB24 ? 3 : 4;
        }

        /// <summary>
        /// Returns the texture's own array, so writing into it changes the pixels, whereas Unity
        /// hands back a copy.
        /// </summary>
        public byte[] GetRawTextureData() { return data; }

        public NativeArray<T> GetRawTextureData<T>() where T : struct
        {
            // Copies the bytes, so writes to the returned array leave the texture unchanged,
            // unlike Unity, whose NativeArray points at the texture's own memory.
            return new NativeArray<T>(MemoryMarshal.Cast<byte, T>(data).ToArray(), Allocator.Temp);
        }

        public bool Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            data = new byte[width * height * BytesPerPixel(format)];
            return true;
        }

        // Byte offsets of r, g, b, a inside one pixel (-1 when the format lacks the channel).
        static readonly int[] Alpha8Channels = { -1, -1, -1, 0 }, RGB24Channels = { 0, 1, 2, -1 }, ARGB32Channels = { 1, 2, 3, 0 }, BGRA32Channels = { 2, 1, 0, 3 }, RGBA32Channels = { 0, 1, 2, 3 };

        int[] Channels()
        {
            switch (format)
            {
                case TextureFormat.Alpha8: return Alpha8Channels;
                case TextureFormat.RGB24: return RGB24Channels;
                case TextureFormat.ARGB32: return ARGB32Channels;
                case TextureFormat.BGRA32: return BGRA32Channels;
                default: return RGBA32Channels;
            }
        }

        void Store(int x, int y, Color32 c, int[] ch)
        {
            int o = (y * width + x) * BytesPerPixel(format);
            if (ch[0] >= 0) data[o + ch[0]] = c.r;
            if (ch[1] >= 0) data[o + ch[1]] = c.g;
            if (ch[2] >= 0) data[o + ch[2]] = c.b;
            if (ch[3] >= 0) data[o + ch[3]] = c.a;
        }

        public Color GetPixel(int x, int y)
        {
            if (data.Length == 0) return Color.clear;
            // Out-of-range coordinates are always clamped here, while Unity clamps or repeats them
            // according to the texture's wrap mode.
            x = Math.Clamp(x, 0, width - 1);
            y = Math.Clamp(y, 0, height - 1);
            int[] ch = Channels();
            int o = (y * width + x) * BytesPerPixel(format);
            byte Get(int i) => ch[i] >= 0 ? data[o + ch[i]] : (byte)255;
            return new Color32(Get(0), Get(1), Get(2), Get(3));
        }

        public void SetPixels(Color[] colors)
        {
            int[] ch = Channels();
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    Store(x, y, colors[y * width + x], ch);
        }

        /// <summary>
        /// These do nothing because the pixels live only in the byte array, while Unity uploads
        /// them to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        // Copies from RenderTexture.active; nothing is ever drawn there, so the region becomes the target's blank (zero) pixels.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            int[] ch = Channels();
            int x1 = Math.Min(width, destX + (int)source.width), y1 = Math.Min(height, destY + (int)source.height);
            for (int y = Math.Max(0, destY); y < y1; y++)
                for (int x = Math.Max(0, destX); x < x1; x++)
                    Store(x, y, new Color32(0, 0, 0, 0), ch);
        }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { ReadPixels(source, destX, destY); }

        // PNG of the pixels (8-bit RGBA, rows top to bottom as PNG wants).
        internal byte[] EncodePng()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color32 c = GetPixel(x, y);
                    raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a);
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) raw.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var ihdr = new byte[13];
            WriteBE(ihdr, 0, (uint)width); WriteBE(ihdr, 4, (uint)height);
            ihdr[8] = 8; ihdr[9] = 6;
            WriteChunk(png, "IHDR", ihdr);
            WriteChunk(png, "IDAT", z.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteBE(byte[] b, int o, uint v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }

        static void WriteChunk(Stream s, string type, byte[] body)
        {
            var head = new byte[8];
            WriteBE(head, 0, (uint)body.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head);
            s.Write(body);
            uint crc = 0xFFFFFFFFu;
            for (int i = 4; i < 8 + body.Length; i++)
            {
                crc ^= i < 8 ? head[i] : body[i - 8];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            var tail = new byte[4];
            WriteBE(tail, 0, ~crc);
            s.Write(tail);
        }

        /// <summary>
        /// Always writes 8-bit RGBA with alpha 255 where the format has no alpha channel, whereas
        /// Unity writes RGB24 textures without an alpha channel.
        /// </summary>
        public byte[] EncodeToPNG() { return EncodePng(); }
    }

    public static class ImageConversion
    {
        // Takes the image size from the JPEG or PNG header and leaves blank pixels of that size (no decoding).
        public static bool LoadImage(Texture2D tex, byte[] data) { return LoadImage(tex, data, false); }

        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (!TryReadSize(data, out int w, out int h)) return false;
            tex.Resize(w, h);
            return true;
        }

        public static byte[] EncodeToPNG(Texture2D tex) { return tex.EncodePng(); }

        static bool TryReadSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 24) return false;
            if (d[0] == 137 && d[1] == 80 && d[2] == 78 && d[3] == 71)
            {
                w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
                h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
                return w > 0 && h > 0;
            }
            if (d[0] != 0xFF || d[1] != 0xD8) return false;
            int i = 2;
            while (i + 9 < d.Length)
            {
                if (d[i] != 0xFF) { i++; continue; }
                byte marker = d[i + 1];
                if (marker == 0xFF) { i++; continue; }
                if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += 2; continue; }
                int length = d[i + 2] << 8 | d[i + 3];
                bool sof = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                if (sof)
                {
                    h = d[i + 5] << 8 | d[i + 6];
                    w = d[i + 7] << 8 | d[i + 8];
                    return w > 0 && h > 0;
                }
                i += 2 + length;
            }
            return false;
        }
    }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, Default = 7 }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public int depth;
        public RenderTextureFormat format;
        bool created;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        /// <summary>
        /// Only sets a flag: no GPU surface is made, unlike Unity's Create, which allocates one.
        /// </summary>
        public bool Create() { created = true; return true; }
        public void Release() { created = false; }
        public bool IsCreated() { return created; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Bounds bounds => new Bounds(new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f), new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));

        // pivot is given as a fraction of the rect, as in the engine, and kept in pixels.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
        }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
    }

    // Screen captures are blank images of the screen's size: nothing is drawn.
    public static class ScreenCapture
    {
        public static Texture2D CaptureScreenshotAsTexture() { return new Texture2D(Screen.width, Screen.height, TextureFormat.RGBA32, false); }

        public static void CaptureScreenshot(string filename) { File.WriteAllBytes(filename, CaptureScreenshotAsTexture().EncodePng()); }
    }
}

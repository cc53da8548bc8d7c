// Stand-in for the engine's textures (UnityEngine.Texture2D): holds pixels, draws nothing.
namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, BGRA32 = 14 }

    public class Texture2D
    {
        public int width { get; private set; }
        public int height { get; private set; }
        public TextureFormat format { get; private set; }
        byte[] data;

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

        public byte[] GetRawTextureData() { return data; }
    }
}

// Stand-in for Unity's textures: sizes and (for Texture2D) pixels are kept; render textures hold nothing, so reading pixels gives black.
namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, RGBAFloat = 20 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, RGB565 = 4, ARGB4444 = 5, Default = 7, DefaultHDR = 9 }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;
        private Color fill = Color.clear;

        private Texture2D() : this(1, 1) { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            base.width = width;
            base.height = height;
            format = textureFormat;
            name = "";
        }

        public TextureFormat format { get; private set; }

        private Color[] Pixels()
        {
            if (pixels == null)
            {
                pixels = new Color[width * height];
                System.Array.Fill(pixels, fill);
            }
            return pixels;
        }

        public Color GetPixel(int x, int y)
        {
            if (pixels == null)
                return fill;
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
                Pixels()[y * width + x] = color;
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            int w = (int)source.width, h = (int)source.height;
            if (destX <= 0 && destY <= 0 && w >= width && h >= height)
            {
                pixels = null;
                fill = Color.black;
                return;
            }
            for (int y = destY; y < destY + h; y++)
                for (int x = destX; x < destX + w; x++)
                    SetPixel(x, y, Color.black);
        }

        /// <summary>
        /// Empty in this stub, since there is no graphics card to upload to; in Unity, Apply sends
        /// the changed pixels to the GPU.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }

    public class RenderTexture : Texture
    {
        private bool created;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            base.width = width;
            base.height = height;
            this.depth = depth;
            this.format = format;
            name = "";
        }

        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool useMipMap { get; set; }

        public bool Create() => created = true;
    }
}

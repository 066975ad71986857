// Stands in for Unity's UnityEngine.Texture2D (with TextureFormat): keeps its pixels so they can be read back.
using System;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture2D : Texture
    {
        private Color32[] pixels;

        public TextureFormat format { get; private set; }

        // A blank placeholder, as Resources hands out for art.
        public Texture2D() : this(0, 0) { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width;
            m_Height = height;
            format = textureFormat;
            pixels = new Color32[width * height];
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != pixels.Length)
                throw new ArgumentException("SetPixels32 needs width * height colors");
            pixels = (Color32[])colors.Clone();
        }

        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }

        // Uploads to the GPU in Unity; nothing to do here.
        public void Apply() { }
    }
}

// Stands in for Unity's UnityEngine.Texture (with TextureWrapMode and FilterMode): a texture's size and sampling settings.
namespace UnityEngine
{
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public class Texture : Object
    {
        // A blank placeholder, as Resources hands out for art.
        public Texture() { }

        protected int m_Width;
        protected int m_Height;

        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }
}

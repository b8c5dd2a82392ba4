// Stand-in for the Unity engine: RenderTexture, a texture that a camera renders into (holds its size and format).
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        private readonly int m_Width;
        private readonly int m_Height;
        private readonly RenderTextureFormat m_Format;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            m_Format = format;
        }

        public override int width
        {
            get { return m_Width; }
        }

        public override int height
        {
            get { return m_Height; }
        }

        public RenderTextureFormat format
        {
            get { return m_Format; }
        }
    }
}

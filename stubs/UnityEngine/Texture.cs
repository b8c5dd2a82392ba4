// Stand-in for the Unity engine: Texture, the base of images (holds its size, has no pixels).
namespace UnityEngine
{
    public class Texture : Object
    {
        [SerializeField]
        private int m_AnisoLevel = 1;

        public virtual int width
        {
            get { return 0; }
        }

        public virtual int height
        {
            get { return 0; }
        }

        public int anisoLevel
        {
            get { return m_AnisoLevel; }
            set { m_AnisoLevel = value; }
        }
    }
}

// Stand-in for the Unity engine: Rect, a 2D rectangle given by its corner (x, y) and its size.
namespace UnityEngine
{
    public struct Rect
    {
        private float m_X;
        private float m_Y;
        private float m_Width;
        private float m_Height;

        public Rect(float x, float y, float width, float height)
        {
            m_X = x;
            m_Y = y;
            m_Width = width;
            m_Height = height;
        }

        public float x
        {
            get { return m_X; }
            set { m_X = value; }
        }

        public float y
        {
            get { return m_Y; }
            set { m_Y = value; }
        }

        public float width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        public float height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }

        /// <summary>
        /// With a negative width these give the smaller edge (x 10, width -4: xMin 6, xMax 10),
        /// whereas Unity's xMin returns x itself and xMax x plus width; the y edges behave alike.
        /// </summary>
        public float xMin
        {
            get { return System.Math.Min(m_X, m_X + m_Width); }
        }

        public float yMin
        {
            get { return System.Math.Min(m_Y, m_Y + m_Height); }
        }

        public float xMax
        {
            get { return System.Math.Max(m_X, m_X + m_Width); }
        }

        public float yMax
        {
            get { return System.Math.Max(m_Y, m_Y + m_Height); }
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", m_X, m_Y, m_Width, m_Height);
        }
    }
}

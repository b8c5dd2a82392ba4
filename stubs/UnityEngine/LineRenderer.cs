// Stand-in for the Unity engine: LineRenderer, which holds its line's points and draws nothing.
namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
        [SerializeField]
        private Vector3[] m_Positions = new Vector3[0];

        public void SetVertexCount(int count)
        {
            System.Array.Resize(ref m_Positions, System.Math.Max(0, count));
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index >= 0 && index < m_Positions.Length)
            {
                m_Positions[index] = position;
            }
        }
    }
}

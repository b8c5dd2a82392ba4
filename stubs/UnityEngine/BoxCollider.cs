// Stand-in for the Unity engine: BoxCollider, a box centred on its transform (size scaled by localScale, not rotated).
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        [SerializeField]
        private Vector3 m_Size = Vector3.one;

        public Vector3 size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        internal override bool GetWorldBounds(out Vector3 min, out Vector3 max)
        {
            Vector3 scale = transform.localScale;
            Vector3 half = new Vector3(
                System.Math.Abs(m_Size.x * scale.x),
                System.Math.Abs(m_Size.y * scale.y),
                System.Math.Abs(m_Size.z * scale.z)) * 0.5f;
            Vector3 centre = transform.position;
            min = centre - half;
            max = centre + half;
            return true;
        }
    }
}

// Stand-in for the Unity engine: Renderer, which holds its materials and draws nothing.
namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField]
        private bool m_Enabled = true;
        [SerializeField]
        private Material m_SharedMaterial;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public Material sharedMaterial
        {
            get { return m_SharedMaterial; }
            set { m_SharedMaterial = value; }
        }

        // This renderer's own material: the first read replaces the shared material with a copy of it owned by
        // this renderer, so changes made through it reach no other renderer.
        public Material material
        {
            get
            {
                if (m_SharedMaterial == null || !ReferenceEquals(m_SharedMaterial.Owner, this))
                {
                    m_SharedMaterial = m_SharedMaterial != null ? m_SharedMaterial.Copy() : new Material();
                    m_SharedMaterial.Owner = this;
                }
                return m_SharedMaterial;
            }
        }
    }
}

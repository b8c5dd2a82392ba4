// Stand-in for the Unity engine: Material, which holds its texture and shader values and draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        // The renderer whose own copy this is (see Renderer.material), or null for a shared material.
        internal Renderer Owner;

        public Texture mainTexture { get; set; }

        // With no shaders to declare properties, a material has the properties that were given a value.
        public bool HasProperty(string propertyName)
        {
            return m_Floats.ContainsKey(propertyName);
        }

        public void SetFloat(string propertyName, float value)
        {
            m_Floats[propertyName] = value;
        }

        internal Material Copy()
        {
            Material copy = new Material();
            copy.name = name + " (Instance)";
            copy.mainTexture = mainTexture;
            copy.m_Floats = new Dictionary<string, float>(m_Floats);
            return copy;
        }
    }
}

// Stand-in for the Unity engine: LayerMask, a bit mask of layers, and the table of layer names.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        // The engine's built-in layers, then the project's own layers from the first user slot on.
        private static readonly Dictionary<string, int> Layers = new Dictionary<string, int>
        {
            { "Default", 0 },
            { "TransparentFX", 1 },
            { "Ignore Raycast", 2 },
            { "Water", 4 },
            { "UI", 5 },
            { "DynamicMap", 8 },
            { "DynamicCIAMap", 9 },
            { "CIATerrain", 10 },
            { "CIAHexTile", 11 },
        };

        [SerializeField]
        private int m_Mask;

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        // The layer index of a layer name, or -1 if no layer has that name.
        public static int NameToLayer(string layerName)
        {
            int layer;
            if (layerName != null && Layers.TryGetValue(layerName, out layer))
            {
                return layer;
            }
            return -1;
        }
    }
}

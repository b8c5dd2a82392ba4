using System.Collections.Generic;
using UnityEngine;

namespace Vietnam.Terrain
{
    /// <summary>
    /// The static map meshes that share one material, joined into one object so that they draw
    /// together. ciaLayer tells whether the group belongs to the CIA map's layers.
    /// </summary>
    public class MeshCombinerGroup
    {
        public List<MeshFilter> meshFilters;
        public bool ciaLayer;
        private Material material;

        public MeshCombinerGroup(Material material, bool ciaLayer)
        {
            this.material = material;
            this.ciaLayer = ciaLayer;
            meshFilters = new List<MeshFilter>();
        }

        /// <summary>
        /// Makes one object under the parent, on the layer of the first mesh, carrying an empty mesh
        /// (the group's meshes are not joined into it) and the group's material. The renderers of the
        /// group's meshes are switched off; the meshes stay where they are, so a pooled grid tile
        /// turns its renderer back on when reused.
        /// </summary>
        public void Combine(Transform parent)
        {
            GameObject combined = new GameObject("Combined " + material.name);
            combined.transform.parent = parent;
            combined.layer = meshFilters[0].gameObject.layer;
            MeshFilter filter = combined.AddComponent<MeshFilter>();
            filter.sharedMesh = new Mesh();
            combined.AddComponent<Renderer>().sharedMaterial = material;

            foreach (MeshFilter meshFilter in meshFilters)
            {
                meshFilter.GetComponent<Renderer>().enabled = false;
            }
        }
    }
}

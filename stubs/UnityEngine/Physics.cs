// Stand-in for the Unity engine: Physics, ray casts against the bounds of the active colliders (no simulation).
namespace UnityEngine
{
    public static class Physics
    {
        // The nearest hit among the enabled colliders of active objects whose layer is in layerMask.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (GameObject go in Engine.AllGameObjects)
            {
                if (go == null || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
                {
                    continue;
                }
                Collider collider = go.GetComponent<Collider>();
                RaycastHit hit;
                if (collider != null && collider.Raycast(ray, out hit, maxDistance)
                    && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }
    }
}

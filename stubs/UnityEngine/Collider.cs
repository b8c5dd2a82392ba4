// Stand-in for the Unity engine: Collider, the base of the shapes that rays are cast against.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        // Casts the ray against this collider alone. A ray that starts inside the shape does not hit it.
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            Vector3 min;
            Vector3 max;
            if (!gameObject.activeInHierarchy || !GetWorldBounds(out min, out max))
            {
                return false;
            }
            float distance;
            if (!IntersectBox(ray, min, max, out distance) || distance > maxDistance)
            {
                return false;
            }
            hitInfo = new RaycastHit(ray.GetPoint(distance), distance, this);
            return true;
        }

        // The axis-aligned world box of the shape; a plain Collider has none.
        internal virtual bool GetWorldBounds(out Vector3 min, out Vector3 max)
        {
            min = Vector3.zero;
            max = Vector3.zero;
            return false;
        }

        private static bool IntersectBox(Ray ray, Vector3 min, Vector3 max, out float distance)
        {
            float[] origin = { ray.origin.x, ray.origin.y, ray.origin.z };
            float[] direction = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] low = { min.x, min.y, min.z };
            float[] high = { max.x, max.y, max.z };
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                if (Math.Abs(direction[axis]) < 1e-8f)
                {
                    if (origin[axis] < low[axis] || origin[axis] > high[axis])
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = (low[axis] - origin[axis]) / direction[axis];
                float t2 = (high[axis] - origin[axis]) / direction[axis];
                enter = Math.Max(enter, Math.Min(t1, t2));
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            distance = enter;
            return enter >= 0f && enter <= exit;
        }
    }
}

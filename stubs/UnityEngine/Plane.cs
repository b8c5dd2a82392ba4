// Stand-in for the Unity engine: Plane, an infinite plane given by a unit normal and a distance from the origin.
using System;

namespace UnityEngine
{
    public struct Plane
    {
        private Vector3 m_Normal;
        private float m_Distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            m_Normal = inNormal.normalized;
            m_Distance = -Vector3.Dot(m_Normal, inPoint);
        }

        // Sets enter to the distance along the ray at which it meets the plane. Returns true only when the
        // plane lies ahead of the ray; a ray parallel to the plane gives false and 0.
        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, m_Normal);
            float height = Vector3.Dot(ray.origin, m_Normal) + m_Distance;
            if (Math.Abs(along) < 1e-6f)
            {
                enter = 0f;
                return false;
            }
            enter = -height / along;
            return enter > 0f;
        }
    }
}

// Stand-in for the Unity engine: Transform, the position, rotation, scale and place in the hierarchy of a GameObject.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        private Vector3 localPos = Vector3.zero;
        private Quaternion localRot = Quaternion.identity;
        private Vector3 localScl = Vector3.one;

        internal Transform()
        {
        }

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                Transform newParent = value == null ? null : value;
                if (ReferenceEquals(newParent, parentTransform))
                {
                    return;
                }
                for (Transform t = newParent; !ReferenceEquals(t, null); t = t.parentTransform)
                {
                    if (ReferenceEquals(t, this))
                    {
                        Debug.LogError("A transform cannot be made a child of itself or of its children: " + name);
                        return;
                    }
                }
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                Vector3 worldScale = LossyScale();
                bool wasActive = gameObject.activeInHierarchy;
                SetParentRaw(newParent);
                position = worldPosition;
                rotation = worldRotation;
                localScl = ReferenceEquals(newParent, null) ? worldScale : Divide(worldScale, newParent.LossyScale());
                Engine.ActiveChanged(gameObject, wasActive);
            }
        }

        // Moves this transform under another (or to the root) without any other effect.
        internal void SetParentRaw(Transform newParent)
        {
            if (!ReferenceEquals(parentTransform, null))
            {
                parentTransform.children.Remove(this);
            }
            parentTransform = newParent;
            if (!ReferenceEquals(newParent, null))
            {
                newParent.children.Add(this);
            }
        }

        public Vector3 localPosition
        {
            get { return localPos; }
            set { localPos = value; }
        }

        public Quaternion localRotation
        {
            get { return localRot; }
            set { localRot = value; }
        }

        public Vector3 localScale
        {
            get { return localScl; }
            set { localScl = value; }
        }

        public Vector3 position
        {
            get { return ReferenceEquals(parentTransform, null) ? localPos : parentTransform.TransformPoint(localPos); }
            set { localPos = ReferenceEquals(parentTransform, null) ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return ReferenceEquals(parentTransform, null) ? localRot : parentTransform.rotation * localRot; }
            set { localRot = ReferenceEquals(parentTransform, null) ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value, Vector3.up); }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException here, whereas Unity
        /// throws its own exception for a transform child out of bounds.
        /// </summary>
        public Transform GetChild(int index)
        {
            return children[index];
        }

        // The child found by name, or by a path of names separated by '/'.
        public Transform Find(string name)
        {
            Transform current = this;
            foreach (string part in name.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.children)
                {
                    if (!child.destroyed && child.gameObject.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 result = localPos + localRot * Multiply(localScl, point);
            return ReferenceEquals(parentTransform, null) ? result : parentTransform.TransformPoint(result);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            if (!ReferenceEquals(parentTransform, null))
            {
                point = parentTransform.InverseTransformPoint(point);
            }
            return Divide(Quaternion.Inverse(localRot) * (point - localPos), localScl);
        }

        public void LookAt(Vector3 worldPosition)
        {
            LookAt(worldPosition, Vector3.up);
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 direction = worldPosition - position;
            if (direction.sqrMagnitude > 0f)
            {
                rotation = Quaternion.LookRotation(direction, worldUp);
            }
        }

        public void Rotate(Vector3 axis, float angle)
        {
            localRot = localRot * Quaternion.AngleAxis(angle, axis);
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.World)
            {
                rotation = Quaternion.AngleAxis(angle, axis) * rotation;
            }
            else
            {
                Rotate(axis, angle);
            }
        }

        public void Translate(float x, float y, float z)
        {
            Translate(new Vector3(x, y, z));
        }

        public void Translate(float x, float y, float z, Space relativeTo)
        {
            Translate(new Vector3(x, y, z), relativeTo);
        }

        public void Translate(Vector3 translation)
        {
            position = position + rotation * translation;
        }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            if (relativeTo == Space.World)
            {
                position = position + translation;
            }
            else
            {
                Translate(translation);
            }
        }

        internal Vector3 LossyScale()
        {
            return ReferenceEquals(parentTransform, null) ? localScl : Multiply(parentTransform.LossyScale(), localScl);
        }

        private static Vector3 Multiply(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        private static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(
                b.x == 0f ? 0f : a.x / b.x,
                b.y == 0f ? 0f : a.y / b.y,
                b.z == 0f ? 0f : a.z / b.z);
        }
    }
}

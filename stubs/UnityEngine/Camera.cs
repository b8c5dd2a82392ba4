// Stand-in for the Unity engine: Camera, a perspective projection from its transform over the screen (renders nothing).
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        // The vertical field of view in degrees.
        [SerializeField]
        private float m_FieldOfView = 60f;
        [SerializeField]
        private float m_NearClipPlane = 0.3f;
        [SerializeField]
        private float m_FarClipPlane = 1000f;
        [SerializeField]
        private float m_Aspect = -1f;
        [SerializeField]
        private int m_CullingMask = -1;
        [SerializeField]
        private CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [SerializeField]
        private TransparencySortMode m_TransparencySortMode = TransparencySortMode.Default;
        [SerializeField]
        private RenderTexture m_TargetTexture;

        // The first enabled camera on an active object, in the order the objects were made.
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.AllGameObjects)
                {
                    if (go == null || !go.activeInHierarchy)
                    {
                        continue;
                    }
                    Camera camera = go.GetComponent<Camera>();
                    if (camera != null && camera.enabled)
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public float nearClipPlane
        {
            get { return m_NearClipPlane; }
        }

        public float farClipPlane
        {
            get { return m_FarClipPlane; }
            set { m_FarClipPlane = value; }
        }

        // Width over height: the value set, else that of the screen (or of the target texture).
        public float aspect
        {
            get
            {
                if (m_Aspect > 0f)
                {
                    return m_Aspect;
                }
                return (float)PixelWidth / PixelHeight;
            }
            set { m_Aspect = value; }
        }

        public int cullingMask
        {
            get { return m_CullingMask; }
            set { m_CullingMask = value; }
        }

        public CameraClearFlags clearFlags
        {
            get { return m_ClearFlags; }
            set { m_ClearFlags = value; }
        }

        public TransparencySortMode transparencySortMode
        {
            get { return m_TransparencySortMode; }
            set { m_TransparencySortMode = value; }
        }

        public RenderTexture targetTexture
        {
            get { return m_TargetTexture; }
            set { m_TargetTexture = value; }
        }

        private int PixelWidth
        {
            get { return Math.Max(1, m_TargetTexture != null ? m_TargetTexture.width : Screen.width); }
        }

        private int PixelHeight
        {
            get { return Math.Max(1, m_TargetTexture != null ? m_TargetTexture.height : Screen.height); }
        }

        // Half the height of the view at distance 1.
        private float HalfHeight
        {
            get { return (float)Math.Tan(m_FieldOfView * Math.PI / 360.0); }
        }

        public void Render()
        {
        }

        // Screen points are in pixels from the bottom-left corner; z is ignored.
        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(new Vector3(position.x / PixelWidth, position.y / PixelHeight, 0f));
        }

        // Viewport points run from (0, 0) bottom-left to (1, 1) top-right; z is ignored. The ray starts on the
        // near plane.
        public Ray ViewportPointToRay(Vector3 position)
        {
            Transform t = transform;
            Vector3 start = t.position + t.rotation * ViewportToLocal(position.x, position.y, m_NearClipPlane);
            return new Ray(start, t.rotation * ViewportToLocal(position.x, position.y, 1f));
        }

        // z of the result is the distance in front of the camera along its view direction.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            return new Vector3(viewport.x * PixelWidth, viewport.y * PixelHeight, viewport.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
            float depth = local.z;
            if (Math.Abs(depth) < 1e-6f)
            {
                depth = depth < 0f ? -1e-6f : 1e-6f;
            }
            float halfHeight = HalfHeight;
            float halfWidth = halfHeight * aspect;
            return new Vector3(
                0.5f + local.x / depth / (2f * halfWidth),
                0.5f + local.y / depth / (2f * halfHeight),
                local.z);
        }

        // The world point at the screen point whose z is the distance in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 local = ViewportToLocal(position.x / PixelWidth, position.y / PixelHeight, position.z);
            Transform t = transform;
            return t.position + t.rotation * local;
        }

        // The point in camera space (z forward) at the given viewport point and depth.
        private Vector3 ViewportToLocal(float x, float y, float depth)
        {
            float halfHeight = HalfHeight;
            float halfWidth = halfHeight * aspect;
            return new Vector3((2f * x - 1f) * halfWidth * depth, (2f * y - 1f) * halfHeight * depth, depth);
        }
    }
}

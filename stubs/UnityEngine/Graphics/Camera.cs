// Part of the Unity engine stand-in: replaces UnityEngine.Camera (real projection maths; rendering sends the camera messages and draws nothing).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    /// <summary>
    /// Only Game, SceneView and Preview are declared in this stub, whereas Unity's CameraType also
    /// has VR and Reflection flags.
    /// </summary>
    [Flags]
    public enum CameraType
    {
        Game = 1,
        SceneView = 2,
        Preview = 4
    }

    // Camera space looks down -z (Unity's convention); viewport (0,0) is bottom-left, z is the distance from the camera.
    public sealed class Camera : Behaviour
    {
        internal static readonly List<Camera> all = new List<Camera>();
        static Camera s_Current;

        float m_Aspect = -1f;
        bool m_CustomProjection;
        bool m_CustomView;
        Matrix4x4 m_Projection;
        Matrix4x4 m_View;
        Rect m_Rect = new Rect(0f, 0f, 1f, 1f);

        Camera()
        {
            all.Add(this);
        }

        internal static void ResetAll()
        {
            all.Clear();
            s_Current = null;
        }

        public float fieldOfView { get; set; } = 60f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public bool orthographic { get; set; }

        public float orthographicSize { get; set; } = 5f;

        public float depth { get; set; }

        public int cullingMask { get; set; } = -1;

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0.019607844f);

        public RenderTexture targetTexture { get; set; }

        public bool allowHDR { get; set; } = true;

        public bool allowMSAA { get; set; } = true;

        public bool useOcclusionCulling { get; set; } = true;

        public CameraType cameraType { get; set; } = CameraType.Game;

        internal Shader replacementShader;
        internal string replacementTag;

        public static Camera main
        {
            get
            {
                foreach (var c in all)
                {
                    if (!c.destroyed && c.isActiveAndEnabled && c.CompareTag("MainCamera"))
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        // The camera rendering right now (inside the camera messages and OnWillRenderObject), else null.
        public static Camera current
        {
            get { return s_Current; }
        }

        public static Camera[] allCameras
        {
            get { return Enabled().ToArray(); }
        }

        internal static List<Camera> Enabled()
        {
            all.RemoveAll(c => c.destroyed);
            return all.FindAll(c => c.isActiveAndEnabled);
        }

        // ---- Viewport

        public Rect rect
        {
            get { return m_Rect; }
            set { m_Rect = value; }
        }

        Vector2 TargetSize
        {
            get
            {
                var t = targetTexture;
                return t ? new Vector2(t.width, t.height) : new Vector2(Screen.width, Screen.height);
            }
        }

        public Rect pixelRect
        {
            get
            {
                var s = TargetSize;
                float x0 = Mathf.Clamp01(m_Rect.xMin), y0 = Mathf.Clamp01(m_Rect.yMin);
                float x1 = Mathf.Clamp01(m_Rect.xMax), y1 = Mathf.Clamp01(m_Rect.yMax);
                return new Rect(x0 * s.x, y0 * s.y, (x1 - x0) * s.x, (y1 - y0) * s.y);
            }
            set
            {
                var s = TargetSize;
                m_Rect = new Rect(value.x / s.x, value.y / s.y, value.width / s.x, value.height / s.y);
            }
        }

        public int pixelWidth
        {
            get { return (int)pixelRect.width; }
        }

        public int pixelHeight
        {
            get { return (int)pixelRect.height; }
        }

        // pixelWidth / pixelHeight unless set.
        public float aspect
        {
            get
            {
                if (m_Aspect > 0f)
                {
                    return m_Aspect;
                }
                var r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
            set { m_Aspect = value; }
        }

        // ---- Matrices

        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                if (m_CustomView)
                {
                    return m_View;
                }
                var t = transform;
                return Matrix4x4.TRS(t.position, t.rotation, new Vector3(1f, 1f, -1f)).inverse;
            }
            set
            {
                m_View = value;
                m_CustomView = true;
            }
        }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_CustomProjection)
                {
                    return m_Projection;
                }
                if (orthographic)
                {
                    float h = orthographicSize, w = h * aspect;
                    return Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane);
                }
                return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            }
            set
            {
                m_Projection = value;
                m_CustomProjection = true;
            }
        }

        public Matrix4x4 cameraToWorldMatrix
        {
            get { return worldToCameraMatrix.inverse; }
        }

        public void ResetProjectionMatrix()
        {
            m_CustomProjection = false;
        }

        public void ResetWorldToCameraMatrix()
        {
            m_CustomView = false;
        }

        public void SetReplacementShader(Shader shader, string replacementTag)
        {
            replacementShader = shader;
            this.replacementTag = replacementTag;
        }

        public void ResetReplacementShader()
        {
            replacementShader = null;
            replacementTag = null;
        }

        // ---- Conversions

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var v = worldToCameraMatrix.MultiplyPoint3x4(position);
            var clip = projectionMatrix * new Vector4(v.x, v.y, v.z, 1f);
            float w = Math.Abs(clip.w) < 1e-20f ? 1e-20f : clip.w;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -v.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3(r.width == 0f ? 0f : (position.x - r.x) / r.width, r.height == 0f ? 0f : (position.y - r.y) / r.height, position.z);
        }

        // The camera-space points of the viewport position on the near and far planes of the projection.
        void ViewLine(Vector3 viewport, out Vector3 near, out Vector3 far)
        {
            var inv = projectionMatrix.inverse;
            float x = viewport.x * 2f - 1f, y = viewport.y * 2f - 1f;
            near = inv.MultiplyPoint(new Vector3(x, y, -1f));
            far = inv.MultiplyPoint(new Vector3(x, y, 1f));
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 near, far;
            ViewLine(position, out near, out far);
            float dz = far.z - near.z;
            float t = Math.Abs(dz) < 1e-20f ? 0f : (-position.z - near.z) / dz;
            return cameraToWorldMatrix.MultiplyPoint3x4(near + (far - near) * t);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        // From the near plane, through the point.
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near, far;
            ViewLine(position, out near, out far);
            var c2w = cameraToWorldMatrix;
            var origin = c2w.MultiplyPoint3x4(near);
            return new Ray(origin, c2w.MultiplyPoint3x4(far) - origin);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }

        // The six planes of the view volume (inward normals), from the combined matrix.
        internal Plane[] FrustumPlanes()
        {
            var m = projectionMatrix * worldToCameraMatrix;
            var planes = new Plane[6];
            for (int i = 0; i < 6; i++)
            {
                int row = i / 2;
                float s = i % 2 == 0 ? 1f : -1f;
                var n = new Vector3(m[3, 0] + s * m[row, 0], m[3, 1] + s * m[row, 1], m[3, 2] + s * m[row, 2]);
                float d = m[3, 3] + s * m[row, 3];
                float len = n.magnitude;
                planes[i] = new Plane(n / len, d / len);
            }
            return planes;
        }

        // Renders now, whether enabled or not: the camera messages run and nothing is drawn.
        public void Render()
        {
            RenderLoop.RenderCamera(this);
        }

        internal static void SetCurrent(Camera c)
        {
            s_Current = c;
        }
    }
}

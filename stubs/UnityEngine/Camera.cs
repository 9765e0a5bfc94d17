// Stand-in for the Unity engine's Camera: real perspective and orthographic projection from its transform,
// field of view, clip planes and pixel size (the target texture's, else the screen's). Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        float m_FieldOfView = 60f, m_Near = 0.3f, m_Far = 1000f, m_OrthographicSize = 5f;
        bool m_Orthographic;
        Rect m_Rect = new Rect(0, 0, 1, 1);
        RenderTexture m_TargetTexture;
        bool m_CustomProjection;
        Matrix4x4 m_Projection;

        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public float nearClipPlane { get => m_Near; set => m_Near = value; }
        public float farClipPlane { get => m_Far; set => m_Far = value; }
        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public RenderTexture targetTexture { get => m_TargetTexture; set => m_TargetTexture = value; }

        // ---- viewport ----
        float TargetWidth => m_TargetTexture != null ? m_TargetTexture.width : Screen.width;
        float TargetHeight => m_TargetTexture != null ? m_TargetTexture.height : Screen.height;
        public Rect pixelRect
        {
            get => new Rect(m_Rect.x * TargetWidth, m_Rect.y * TargetHeight, m_Rect.width * TargetWidth, m_Rect.height * TargetHeight);
            set => m_Rect = new Rect(value.x / TargetWidth, value.y / TargetHeight, value.width / TargetWidth, value.height / TargetHeight);
        }
        public int pixelWidth => Mathf.RoundToInt(pixelRect.width);
        public int pixelHeight => Mathf.RoundToInt(pixelRect.height);
        public float aspect => pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight;

        // ---- matrices (OpenGL conventions, as Unity's: camera space looks down -z) ----
        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1, 1, -1)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
        // Once set, the projection stays as given (field of view and clip planes no longer change it).
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_CustomProjection) return m_Projection;
                if (m_Orthographic) { float h = m_OrthographicSize, w = h * aspect; return Matrix4x4.Ortho(-w, w, -h, h, m_Near, m_Far); }
                return Matrix4x4.Perspective(m_FieldOfView, aspect, m_Near, m_Far);
            }
            set { m_Projection = value; m_CustomProjection = true; }
        }
        Matrix4x4 ViewProjection => projectionMatrix * worldToCameraMatrix;

        // ---- conversions ----
        // Viewport: (0,0) bottom left to (1,1) top right; z is the distance in world units in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var clip = ViewProjection * new Vector4(position.x, position.y, position.z, 1f);
            float w = clip.w == 0 ? 1e-7f : clip.w;
            float eyeDepth = -worldToCameraMatrix.MultiplyPoint3x4(position).z;
            return new Vector3(clip.x / w * 0.5f + 0.5f, clip.y / w * 0.5f + 0.5f, eyeDepth);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            var pr = pixelRect;
            return new Vector3(pr.x + v.x * pr.width, pr.y + v.y * pr.height, v.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            var pr = pixelRect;
            return new Vector3(pr.width == 0 ? 0 : (position.x - pr.x) / pr.width, pr.height == 0 ? 0 : (position.y - pr.y) / pr.height, position.z);
        }

        // The points on the near and far clip planes under a viewport point.
        void Unproject(Vector3 viewport, out Vector3 nearPoint, out Vector3 farPoint)
        {
            var inv = ViewProjection.inverse;
            float nx = viewport.x * 2f - 1f, ny = viewport.y * 2f - 1f;
            nearPoint = inv.MultiplyPoint(new Vector3(nx, ny, -1f));
            farPoint = inv.MultiplyPoint(new Vector3(nx, ny, 1f));
        }
        public Ray ViewportPointToRay(Vector3 position)
        {
            Unproject(position, out var n, out var f);
            return new Ray(n, f - n);
        }
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
        // The point under a viewport point at position.z world units in front of the camera.
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Unproject(position, out var n, out var f);
            Vector3 dir = (f - n).normalized, fwd = transform.forward;
            float along = Vector3.Dot(dir, fwd);
            if (Mathf.Approximately(along, 0f)) return n;
            float nearDepth = Vector3.Dot(n - transform.position, fwd);
            return n + dir * ((position.z - nearDepth) / along);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        // ---- rendering (nothing is drawn) ----
        public void Render() { }

        // ---- the cameras of the scene ----
        public static Camera current => null;   // the camera being drawn: none, outside a draw
        public static Camera[] allCameras
        {
            get
            {
                var list = new List<Camera>();
                foreach (var go in Frame.s_Objects)
                {
                    if (go.m_Destroyed || !go.activeInHierarchy) continue;
                    foreach (var c in go.m_Components) if (c is Camera cam && !cam.m_Destroyed && cam.enabled) list.Add(cam);
                }
                return list.ToArray();
            }
        }
        // The first enabled camera tagged "MainCamera", else the first enabled camera.
        public static Camera main
        {
            get
            {
                var all = allCameras;
                foreach (var c in all) if (c.gameObject.tag == "MainCamera") return c;
                return all.Length > 0 ? all[0] : null;
            }
        }
    }
}

// Stand-in for Unity's Camera: the projection between screen points and the world (nothing is rendered).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private static readonly List<Camera> s_All = new List<Camera>();
        private float m_Aspect = -1f;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;

        // The screen's width over height unless set.
        public float aspect
        {
            get { return m_Aspect > 0f ? m_Aspect : (float)Screen.width / Screen.height; }
            set { m_Aspect = value; }
        }

        public void ResetAspect() { m_Aspect = -1f; }

        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                s_All.RemoveAll(c => c.m_Destroyed);
                foreach (Camera c in s_All)
                    if (c.enabled && c.m_GameObject.activeInHierarchy && c.m_GameObject.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        internal override void OnAttached() { s_All.Add(this); }

        internal static void Clear() { s_All.Clear(); }

        private float TanHalfFov { get { return (float)Math.Tan(fieldOfView * 0.5 * Math.PI / 180.0); } }

        // The point's offset from the screen centre, in view units at distance 1 (perspective) or world units (orthographic).
        private Vector2 ViewOffset(Vector3 screenPoint)
        {
            float nx = 2f * screenPoint.x / Screen.width - 1f, ny = 2f * screenPoint.y / Screen.height - 1f;
            float h = orthographic ? orthographicSize : TanHalfFov;
            return new Vector2(nx * h * aspect, ny * h);
        }

        // From the near plane, through the screen point (pixels, origin bottom-left).
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Transform t = transform;
            Quaternion r = t.rotation;
            Vector2 o = ViewOffset(pos);
            if (orthographic)
                return new Ray(t.position + r * new Vector3(o.x, o.y, nearClipPlane), r * Vector3.forward);
            Vector3 direction = r * new Vector3(o.x, o.y, 1f);
            return new Ray(t.position + direction * nearClipPlane, direction);
        }

        // Pixels from the bottom-left; z is the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
            float h = orthographic ? orthographicSize : TanHalfFov * local.z;
            float nx = h == 0f ? 0f : local.x / (h * aspect), ny = h == 0f ? 0f : local.y / h;
            return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, local.z);
        }

        // The world point at screen (x, y) and distance z in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Transform t = transform;
            Vector2 o = ViewOffset(position);
            Vector3 local = orthographic ? new Vector3(o.x, o.y, position.z) : new Vector3(o.x * position.z, o.y * position.z, position.z);
            return t.position + t.rotation * local;
        }
    }
}

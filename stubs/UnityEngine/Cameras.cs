// Stands in for the Unity engine's Camera and Light: plain components; a camera keeps its settings.
// Camera.main is the first enabled camera tagged "MainCamera" (else any enabled camera), and the
// point conversions use a simple perspective or orthographic projection from the camera's
// transform onto the screen (or its target texture). Nothing is drawn. Written for this project.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> s_Enabled = new List<Camera>();

        static Camera()
        {
            EngineHost.s_ResetHooks.Add(() => s_Enabled.Clear());
        }

        float m_Aspect = -1f;

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public RenderTexture targetTexture { get; set; }

        /// <summary>The part of the screen drawn to, from 0 to 1.</summary>
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        internal override void OnEngineEnable(bool enabled)
        {
            if (!enabled) s_Enabled.Remove(this);
            else if (!s_Enabled.Contains(this)) s_Enabled.Add(this);
        }

        internal override void OnDestroyedByEngine() => s_Enabled.Remove(this);

        /// <summary>The first enabled camera tagged "MainCamera", else the first enabled camera.</summary>
        public static Camera main
        {
            get
            {
                Camera any = null;
                foreach (var c in s_Enabled)
                {
                    if (!c.isActiveAndEnabled) continue;
                    if (c.CompareTag("MainCamera")) return c;
                    if (any == null) any = c;
                }
                return any;
            }
        }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                var r = rect;
                return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
            }
        }

        /// <summary>Width over height of the view, unless set.</summary>
        public float aspect
        {
            get
            {
                if (m_Aspect > 0f) return m_Aspect;
                var p = pixelRect;
                return p.height > 0f ? p.width / p.height : 1f;
            }
            set { m_Aspect = value; }
        }

        // ---- projection ----

        // Half the height of the view at the given distance in front of the camera.
        float HalfHeight(float distance) =>
            orthographic ? orthographicSize : distance * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var t = transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
            float halfH = HalfHeight(local.z);
            float halfW = halfH * aspect;
            if (halfH == 0f || halfW == 0f) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(0.5f + local.x / (2f * halfW), 0.5f + local.y / (2f * halfH), local.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            var p = pixelRect;
            return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
    }

    public sealed class Light : Behaviour
    {
    }
}

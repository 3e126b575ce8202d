// Stands in for the Unity engine's RectTransformUtility: screen points against RectTransforms. With
// no camera (a screen-space overlay canvas) world x/y are screen pixels; with a camera the rect's
// plane is mapped to the screen through the camera's WorldToScreenPoint. Written for this project.
using System;

namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (rect == null) return false;
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local)) return false;
            return rect.rect.Contains(local);
        }

        /// <summary>
        /// The point of the rect's plane under the screen point, in the rect's local space; false
        /// when the plane is seen edge-on.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null) return false;
            return cam == null
                ? OverlayToLocal(rect, screenPoint, out localPoint)
                : CameraToLocal(rect, screenPoint, cam, out localPoint);
        }

        // Overlay: the screen is the world's z = const plane; cast along +z onto the rect's plane.
        static bool OverlayToLocal(RectTransform rect, Vector2 screenPoint, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 normal = rect.rotation * Vector3.forward;
            Vector3 origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
            float denom = normal.z;
            if (Math.Abs(denom) < 1e-6f) return false;
            float t = Vector3.Dot(rect.position - origin, normal) / denom;
            Vector3 world = origin + new Vector3(0f, 0f, t);
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        // Camera: the map from the rect's plane to the screen is projective, so it is fixed by the
        // screen positions of four points of the plane; solve the inverse map from them.
        static bool CameraToLocal(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            var r = rect.rect;
            float w = Math.Max(Math.Abs(r.width), 1f), h = Math.Max(Math.Abs(r.height), 1f);
            var local = new[] { new Vector2(0f, 0f), new Vector2(w, 0f), new Vector2(0f, h), new Vector2(w, h) };
            var screen = new Vector2[4];
            for (int i = 0; i < 4; i++)
            {
                Vector3 s = cam.WorldToScreenPoint(rect.TransformPoint(local[i]));
                screen[i] = new Vector2(s.x, s.y);
            }
            if (!SolveHomography(screen, local, out double[] m)) return false;
            double x = screenPoint.x, y = screenPoint.y;
            double d = m[6] * x + m[7] * y + 1.0;
            if (Math.Abs(d) < 1e-12) return false;
            localPoint = new Vector2((float)((m[0] * x + m[1] * y + m[2]) / d), (float)((m[3] * x + m[4] * y + m[5]) / d));
            return true;
        }

        // Finds m (8 values, m8 = 1) with to = (m0 x + m1 y + m2, m3 x + m4 y + m5) / (m6 x + m7 y + 1).
        static bool SolveHomography(Vector2[] from, Vector2[] to, out double[] m)
        {
            var a = new double[8, 9];
            for (int i = 0; i < 4; i++)
            {
                double x = from[i].x, y = from[i].y, u = to[i].x, v = to[i].y;
                int r = i * 2;
                a[r, 0] = x; a[r, 1] = y; a[r, 2] = 1; a[r, 6] = -u * x; a[r, 7] = -u * y; a[r, 8] = u;
                a[r + 1, 3] = x; a[r + 1, 4] = y; a[r + 1, 5] = 1; a[r + 1, 6] = -v * x; a[r + 1, 7] = -v * y; a[r + 1, 8] = v;
            }
            m = new double[8];
            for (int c = 0; c < 8; c++)
            {
                int pivot = c;
                for (int r = c + 1; r < 8; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[pivot, c])) pivot = r;
                if (Math.Abs(a[pivot, c]) < 1e-12) return false;
                if (pivot != c)
                    for (int j = 0; j < 9; j++) { var t = a[c, j]; a[c, j] = a[pivot, j]; a[pivot, j] = t; }
                for (int r = 0; r < 8; r++)
                {
                    if (r == c) continue;
                    double f = a[r, c] / a[c, c];
                    if (f == 0) continue;
                    for (int j = c; j < 9; j++) a[r, j] -= f * a[c, j];
                }
            }
            for (int i = 0; i < 8; i++) m[i] = a[i, 8] / a[i, i];
            return true;
        }
    }
}

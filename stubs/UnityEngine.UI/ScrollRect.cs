// Stands in for the Unity engine's UnityEngine.UI.ScrollRect: it keeps its content and viewport and
// reads and sets the normalized scroll position by moving the content; there is no dragging or
// inertia. Written for this project.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;

        protected ScrollRect() { }

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }

        RectTransform viewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

        public float verticalNormalizedPosition
        {
            get { return GetNormalizedPosition(1); }
            set { SetNormalizedPosition(value, 1); }
        }

        // The content's and the view's extents along the axis, in the view's local space.
        bool GetExtents(int axis, out float contentMin, out float contentSize, out float viewMin, out float viewSize)
        {
            contentMin = contentSize = viewMin = viewSize = 0f;
            var view = viewRect;
            if (m_Content == null || view == null) return false;
            var vr = view.rect;
            viewMin = vr.min[axis];
            viewSize = vr.size[axis];
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            float min = float.PositiveInfinity, max = float.NegativeInfinity;
            foreach (var c in corners)
            {
                float v = view.InverseTransformPoint(c)[axis];
                min = Math.Min(min, v);
                max = Math.Max(max, v);
            }
            contentMin = min;
            contentSize = max - min;
            return true;
        }

        /// <summary>0 when the content's start (left or bottom) is at the view's, 1 when its end is.</summary>
        float GetNormalizedPosition(int axis)
        {
            if (!GetExtents(axis, out float contentMin, out float contentSize, out float viewMin, out float viewSize)) return 0f;
            float hidden = contentSize - viewSize;
            if (hidden <= 0f) return viewMin > contentMin ? 1f : 0f;
            return (viewMin - contentMin) / hidden;
        }

        void SetNormalizedPosition(float value, int axis)
        {
            if (!GetExtents(axis, out float contentMin, out float contentSize, out float viewMin, out float viewSize)) return;
            float hidden = contentSize - viewSize;
            float target = viewMin - value * Math.Max(hidden, 0f);
            float delta = target - contentMin;
            if (Math.Abs(delta) < 1e-5f) return;
            var local = Vector3.zero;
            local[axis] = delta;
            m_Content.position += viewRect.TransformVector(local);
        }
    }
}

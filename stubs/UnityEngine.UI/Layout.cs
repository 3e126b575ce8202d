// Stands in for the Unity engine's UnityEngine.UI layout and canvas-update surface: ICanvasElement
// and CanvasUpdate, LayoutElement (keeps its sizes), the layout controller interface,
// LayoutRebuilder, which runs the layout controllers found under a RectTransform, and
// VerticalLayoutGroup in its plainest form. Written for this project.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public enum CanvasUpdate
    {
        Prelayout = 0,
        Layout = 1,
        PostLayout = 2,
        PreRender = 3,
        LatePreRender = 4,
        MaxUpdateValue = 5,
    }

    public interface ICanvasElement
    {
        void Rebuild(CanvasUpdate executing);

        Transform transform { get; }

        void LayoutComplete();

        void GraphicUpdateComplete();

        bool IsDestroyed();
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();

        void SetLayoutVertical();
    }

    public interface ILayoutIgnorer
    {
        bool ignoreLayout { get; }
    }

    public class LayoutElement : UIBehaviour, ILayoutIgnorer
    {
        [SerializeField] bool m_IgnoreLayout;
        [SerializeField] float m_MinWidth = -1f;
        [SerializeField] float m_MinHeight = -1f;
        [SerializeField] float m_PreferredWidth = -1f;
        [SerializeField] float m_PreferredHeight = -1f;
        [SerializeField] float m_FlexibleWidth = -1f;
        [SerializeField] float m_FlexibleHeight = -1f;
        [SerializeField] int m_LayoutPriority = 1;

        protected LayoutElement() { }

        public virtual bool ignoreLayout { get { return m_IgnoreLayout; } set { m_IgnoreLayout = value; } }
        public virtual float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; } }
        public virtual float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; } }
        public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
        public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
        public virtual float flexibleWidth { get { return m_FlexibleWidth; } set { m_FlexibleWidth = value; } }
        public virtual float flexibleHeight { get { return m_FlexibleHeight; } set { m_FlexibleHeight = value; } }
        public virtual int layoutPriority { get { return m_LayoutPriority; } set { m_LayoutPriority = value; } }
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Runs the layout controllers under layoutRoot now: the horizontal pass, then the vertical
        /// pass, each from the root down.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            var controllers = new List<ILayoutController>();
            Collect(layoutRoot, controllers);
            foreach (var c in controllers) c.SetLayoutHorizontal();
            foreach (var c in controllers) c.SetLayoutVertical();
        }

        /// <summary>There is no deferred canvas update here: the rebuild happens at once.</summary>
        public static void MarkLayoutForRebuild(RectTransform rect) => ForceRebuildLayoutImmediate(rect);

        static void Collect(Transform t, List<ILayoutController> into)
        {
            if (!t.gameObject.activeInHierarchy) return;
            foreach (var c in t.GetComponents<Component>())
                if (c is ILayoutController lc && (!(c is Behaviour b) || b.isActiveAndEnabled)) into.Add(lc);
            for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), into);
        }
    }

    /// <summary>
    /// Stacks its active children from the top of its rect down, each as tall as its own rect and
    /// centred across it, with no spacing or padding. It lays them out at the end of every frame,
    /// where the engine's canvas update would.
    /// </summary>
    public class VerticalLayoutGroup : UIBehaviour, ILayoutController
    {
        protected VerticalLayoutGroup() { }

        public virtual void SetLayoutHorizontal() { }

        public virtual void SetLayoutVertical()
        {
            var rect = ((RectTransform)transform).rect;
            float top = rect.yMax;
            foreach (Transform t in transform)
            {
                if (!(t is RectTransform child) || !child.gameObject.activeSelf) continue;
                var size = child.sizeDelta;
                child.anchoredPosition = new Vector2(rect.center.x + (child.pivot.x - 0.5f) * size.x, top - (1f - child.pivot.y) * size.y);
                top -= size.y;
            }
        }

        void LateUpdate() => SetLayoutVertical();
    }
}

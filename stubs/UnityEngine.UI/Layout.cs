// Stands in for the Unity engine's UnityEngine.UI layout and canvas-update surface: ICanvasElement
// and CanvasUpdate, LayoutElement (keeps its sizes) and VerticalLayoutGroup in its plainest form.
// Written for this project.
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
    }

    public class LayoutElement : UIBehaviour
    {
        [SerializeField] float m_PreferredWidth = -1f;
        [SerializeField] float m_PreferredHeight = -1f;

        protected LayoutElement() { }

        public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
        public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
    }

    /// <summary>
    /// Stacks its active children from the top of its rect down, each as tall as its own rect and
    /// centred across it, with no spacing or padding. It lays them out at the end of every frame,
    /// where the engine's canvas update would.
    /// </summary>
    public class VerticalLayoutGroup : UIBehaviour
    {
        protected VerticalLayoutGroup() { }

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

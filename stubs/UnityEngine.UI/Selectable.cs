// Stands in for the Unity engine's UnityEngine.UI.Selectable with Navigation, ColorBlock and
// SpriteState: a selectable keeps its selection, pointer and interactable state, moves the
// EventSystem selection on OnMove (explicit targets, or the nearest selectable in that direction),
// and applies its color tint or sprite swap to its target graphic. Written for this project.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation : IEquatable<Navigation>
    {
        [Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4,
        }

        [SerializeField] Mode m_Mode;
        [SerializeField] Selectable m_SelectOnUp;
        [SerializeField] Selectable m_SelectOnDown;
        [SerializeField] Selectable m_SelectOnLeft;
        [SerializeField] Selectable m_SelectOnRight;

        public Mode mode { get { return m_Mode; } set { m_Mode = value; } }
        public Selectable selectOnUp { get { return m_SelectOnUp; } set { m_SelectOnUp = value; } }
        public Selectable selectOnDown { get { return m_SelectOnDown; } set { m_SelectOnDown = value; } }
        public Selectable selectOnLeft { get { return m_SelectOnLeft; } set { m_SelectOnLeft = value; } }
        public Selectable selectOnRight { get { return m_SelectOnRight; } set { m_SelectOnRight = value; } }

        public static Navigation defaultNavigation => new Navigation { m_Mode = Mode.Automatic };

        public bool Equals(Navigation other) =>
            mode == other.mode && selectOnUp == other.selectOnUp && selectOnDown == other.selectOnDown &&
            selectOnLeft == other.selectOnLeft && selectOnRight == other.selectOnRight;

        public override bool Equals(object obj) => obj is Navigation n && Equals(n);

        public override int GetHashCode() => (int)m_Mode;
    }

    [Serializable]
    public struct ColorBlock : IEquatable<ColorBlock>
    {
        [SerializeField] Color m_NormalColor;
        [SerializeField] Color m_HighlightedColor;
        [SerializeField] Color m_PressedColor;
        [SerializeField] Color m_SelectedColor;
        [SerializeField] Color m_DisabledColor;
        [SerializeField] float m_ColorMultiplier;
        [SerializeField] float m_FadeDuration;

        public Color normalColor { get { return m_NormalColor; } set { m_NormalColor = value; } }
        public Color highlightedColor { get { return m_HighlightedColor; } set { m_HighlightedColor = value; } }
        public Color pressedColor { get { return m_PressedColor; } set { m_PressedColor = value; } }
        public Color selectedColor { get { return m_SelectedColor; } set { m_SelectedColor = value; } }
        public Color disabledColor { get { return m_DisabledColor; } set { m_DisabledColor = value; } }
        public float colorMultiplier { get { return m_ColorMultiplier; } set { m_ColorMultiplier = value; } }
        public float fadeDuration { get { return m_FadeDuration; } set { m_FadeDuration = value; } }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            m_NormalColor = new Color32(255, 255, 255, 255),
            m_HighlightedColor = new Color32(245, 245, 245, 255),
            m_PressedColor = new Color32(200, 200, 200, 255),
            m_SelectedColor = new Color32(245, 245, 245, 255),
            m_DisabledColor = new Color32(200, 200, 200, 128),
            m_ColorMultiplier = 1f,
            m_FadeDuration = 0.1f,
        };

        public bool Equals(ColorBlock other) =>
            normalColor == other.normalColor && highlightedColor == other.highlightedColor &&
            pressedColor == other.pressedColor && selectedColor == other.selectedColor &&
            disabledColor == other.disabledColor && colorMultiplier == other.colorMultiplier &&
            fadeDuration == other.fadeDuration;

        public override bool Equals(object obj) => obj is ColorBlock c && Equals(c);

        public override int GetHashCode() => normalColor.GetHashCode();
    }

    [Serializable]
    public struct SpriteState
    {
        [SerializeField] Sprite m_HighlightedSprite;
        [SerializeField] Sprite m_PressedSprite;
        [SerializeField] Sprite m_SelectedSprite;
        [SerializeField] Sprite m_DisabledSprite;

        public Sprite highlightedSprite { get { return m_HighlightedSprite; } set { m_HighlightedSprite = value; } }
        public Sprite pressedSprite { get { return m_PressedSprite; } set { m_PressedSprite = value; } }
        public Sprite selectedSprite { get { return m_SelectedSprite; } set { m_SelectedSprite = value; } }
        public Sprite disabledSprite { get { return m_DisabledSprite; } set { m_DisabledSprite = value; } }
    }

    /// <summary>
    /// Unlike Unity's Selectable, this one implements none of the pointer enter, exit, down or up
    /// handlers, and nothing here sets m_PointerInside or m_PointerDown to true. So
    /// currentSelectionState never gives Highlighted or Pressed, and OnPointerUp is only a public
    /// method that no event reaches.
    /// </summary>
    [DisallowMultipleComponent]
    public class Selectable : UIBehaviour, IMoveHandler, ISelectHandler, IDeselectHandler
    {
        // The enabled selectables, in the order they were enabled.
        internal static readonly List<Selectable> s_Selectables = new List<Selectable>();

        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap,
            Animation,
        }

        protected enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Selected,
            Disabled,
        }

        [SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] Transition m_Transition = Transition.ColorTint;
        [SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] SpriteState m_SpriteState;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;

        [NonSerialized] bool m_PointerInside;
        [NonSerialized] bool m_PointerDown;
        [NonSerialized] bool m_HasSelection;

        protected Selectable() { }

        /// <summary>A new array of the enabled selectables.</summary>
        public static Selectable[] allSelectablesArray => s_Selectables.ToArray();

        public Navigation navigation
        {
            get { return m_Navigation; }
            set
            {
                if (m_Navigation.Equals(value)) return;
                m_Navigation = value;
                OnSetProperty();
            }
        }

        public Transition transition
        {
            get { return m_Transition; }
            set
            {
                if (m_Transition == value) return;
                m_Transition = value;
                OnSetProperty();
            }
        }

        public ColorBlock colors
        {
            get { return m_Colors; }
            set
            {
                if (m_Colors.Equals(value)) return;
                m_Colors = value;
                OnSetProperty();
            }
        }

        public Graphic targetGraphic
        {
            get { return m_TargetGraphic; }
            set
            {
                if (ReferenceEquals(m_TargetGraphic, value)) return;
                m_TargetGraphic = value;
                OnSetProperty();
            }
        }

        public Image image
        {
            get { return m_TargetGraphic as Image; }
            set { targetGraphic = value; }
        }

        /// <summary>Turning it off drops the EventSystem selection if this object holds it.</summary>
        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                var es = EventSystem.current;
                if (!m_Interactable && es != null && es.currentSelectedGameObject == gameObject)
                    es.SetSelectedGameObject(null);
                OnSetProperty();
            }
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (m_PointerDown) return SelectionState.Pressed;
                if (m_HasSelection) return SelectionState.Selected;
                if (m_PointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        /// <summary>Interactable, and no enabled CanvasGroup above (up to one that ignores its parents) forbids it.</summary>
        public virtual bool IsInteractable() => m_Interactable && GroupsAllowInteraction();

        bool GroupsAllowInteraction()
        {
            if (m_GameObject == null) return true;
            for (var t = transform; t != null; t = t.parent)
            {
                var groups = t.GetComponents<CanvasGroup>();
                foreach (var g in groups)
                {
                    if (g.enabled && !g.interactable) return false;
                }
                foreach (var g in groups)
                    if (g.ignoreParentGroups) return true;
            }
            return true;
        }

        protected override void Awake()
        {
            base.Awake();
            if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UIState.Ensure();
            if (!s_Selectables.Contains(this)) s_Selectables.Add(this);
            var es = EventSystem.current;
            if (es != null && es.currentSelectedGameObject == gameObject) m_HasSelection = true;
            m_PointerDown = false;
            DoStateTransition(currentSelectionState, true);
        }

        protected override void OnDisable()
        {
            s_Selectables.Remove(this);
            InstantClearState();
            base.OnDisable();
        }

        void OnSetProperty()
        {
            if (m_GameObject == null) return;
            DoStateTransition(currentSelectionState, false);
        }

        /// <summary>Forgets pointer and selection state and shows the normal look at once.</summary>
        protected virtual void InstantClearState()
        {
            m_PointerInside = false;
            m_PointerDown = false;
            m_HasSelection = false;
            // This tints normalColor times colorMultiplier. For ColorTint, Unity's
            // InstantClearState tints plain white, so the two match only while the normal colour
            // is white and the multiplier is 1.
            ApplyTransition(SelectionState.Normal, true);
        }

        void EvaluateAndTransitionToSelectionState()
        {
            if (!IsActive() || !IsInteractable()) return;
            DoStateTransition(currentSelectionState, false);
        }

        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            if (!gameObject.activeInHierarchy) return;
            ApplyTransition(state, instant);
        }

        void ApplyTransition(SelectionState state, bool instant)
        {
            // Animation changes nothing in this stub, whereas Unity fires the matching animator
            // trigger.
            switch (m_Transition)
            {
                case Transition.ColorTint:
                {
                    if (m_TargetGraphic == null) return;
                    Color c;
                    switch (state)
                    {
                        case SelectionState.Highlighted: c = m_Colors.highlightedColor; break;
                        case SelectionState.Pressed: c = m_Colors.pressedColor; break;
                        case SelectionState.Selected: c = m_Colors.selectedColor; break;
                        case SelectionState.Disabled: c = m_Colors.disabledColor; break;
                        default: c = m_Colors.normalColor; break;
                    }
                    m_TargetGraphic.CrossFadeColor(c * m_Colors.colorMultiplier, instant ? 0f : m_Colors.fadeDuration, true, true);
                    break;
                }
                case Transition.SpriteSwap:
                {
                    var img = image;
                    if (img == null) return;
                    Sprite s;
                    switch (state)
                    {
                        case SelectionState.Highlighted: s = m_SpriteState.highlightedSprite; break;
                        case SelectionState.Pressed: s = m_SpriteState.pressedSprite; break;
                        case SelectionState.Selected: s = m_SpriteState.selectedSprite; break;
                        case SelectionState.Disabled: s = m_SpriteState.disabledSprite; break;
                        default: s = null; break;
                    }
                    img.overrideSprite = s;
                    break;
                }
            }
        }

        // ---- navigation ----

        /// <summary>
        /// The nearest enabled, interactable, navigable selectable ahead in the world direction dir:
        /// among those whose centre lies ahead (positive dot product), the one with the best
        /// alignment over squared distance.
        /// </summary>
        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            // Unity measures from the point where dir leaves this selectable's rect edge, not from
            // its centre as here, so the scores of nearby candidates can differ from Unity's.
            Vector3 from = CentreOf(this);
            Selectable best = null;
            float bestScore = float.NegativeInfinity;
            foreach (var sel in s_Selectables)
            {
                if (sel == null || ReferenceEquals(sel, this)) continue;
                if (!sel.IsActive() || !sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None) continue;
                Vector3 to = CentreOf(sel) - from;
                float dot = Vector3.Dot(dir, to);
                if (dot <= 0f) continue;
                float score = dot / to.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = sel;
                }
            }
            return best;
        }

        static Vector3 CentreOf(Selectable s)
        {
            var t = s.transform;
            if (t is RectTransform rt) return rt.TransformPoint(rt.rect.center);
            return t.position;
        }

        Selectable FindAutomatic(Navigation.Mode axis, Selectable explicitTarget, Vector3 localDir)
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit) return explicitTarget;
            if ((m_Navigation.mode & axis) != 0) return FindSelectable(transform.rotation * localDir);
            return null;
        }

        public virtual Selectable FindSelectableOnLeft() =>
            FindAutomatic(Navigation.Mode.Horizontal, m_Navigation.selectOnLeft, Vector3.left);

        public virtual Selectable FindSelectableOnRight() =>
            FindAutomatic(Navigation.Mode.Horizontal, m_Navigation.selectOnRight, Vector3.right);

        public virtual Selectable FindSelectableOnUp() =>
            FindAutomatic(Navigation.Mode.Vertical, m_Navigation.selectOnUp, Vector3.up);

        public virtual Selectable FindSelectableOnDown() =>
            FindAutomatic(Navigation.Mode.Vertical, m_Navigation.selectOnDown, Vector3.down);

        void Navigate(AxisEventData eventData, Selectable sel)
        {
            if (sel == null || !sel.IsActive()) return;
            if (eventData != null) eventData.selectedObject = sel.gameObject;
            else if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(sel.gameObject);
        }

        /// <summary>Moves the EventSystem selection to the selectable found in the event's direction.</summary>
        public virtual void OnMove(AxisEventData eventData)
        {
            switch (eventData.moveDir)
            {
                case MoveDirection.Right: Navigate(eventData, FindSelectableOnRight()); break;
                case MoveDirection.Up: Navigate(eventData, FindSelectableOnUp()); break;
                case MoveDirection.Left: Navigate(eventData, FindSelectableOnLeft()); break;
                case MoveDirection.Down: Navigate(eventData, FindSelectableOnDown()); break;
            }
        }

        // ---- selection and pointer ----

        public virtual void OnSelect(BaseEventData eventData)
        {
            m_HasSelection = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            m_HasSelection = false;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_PointerDown = false;
            EvaluateAndTransitionToSelectionState();
        }
    }
}

using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Derived styles such as UIButtonBinding's call UpdateButtonColors and Bounce on this component,
/// so it must be present.
/// </summary>
[RequireComponent(typeof(UIButtonStyle))]
public class UIButton : Button
{
  /// <summary>
  /// Shared by every UIButton; measured in unscaled seconds, so a paused or slowed timescale does
  /// not lengthen it.
  /// </summary>
  protected static float submitDelay = 0.2f;
  public bool delayOnClick = true;
  /// <summary>
  /// Set by a delayed submit that switched navigation off. Disabling the button stops the delay,
  /// so OnDisable turns navigation back on if the delay has not ended.
  /// </summary>
  private bool clickDelayed;

  protected override void Start() => base.Start();

    // the delay between clicking the button, and having OnSubmit executed
    public override void OnSubmit(BaseEventData eventData)
    {
        if (delayOnClick)
        {
            // Navigation stays off until DelayedClickEvent finishes, so the selection cannot move
            // away during the delay. It is switched off first, as the routine's first step runs at
            // once and may end it at once.
            Singleton<UIManager>.Instance.eventSystem.sendNavigationEvents = false;
            clickDelayed = true;
            StartCoroutine(DelayedClickEvent(eventData));
        }
        else
        {
            base.OnSubmit(eventData);
        }
    }

    protected virtual IEnumerator DelayedClickEvent(BaseEventData eventData)
    {
        float timer = 0f;
        // Counts frames until at least submitDelay has passed; with 0.2 and 60 fps that is about
        // 12 frames.
        while (timer < submitDelay)
        {
            timer += Time.unscaledDeltaTime;
            yield return null;
        }
        // Navigation is turned back on before the real submit runs, so a handler that changes
        // selection is not blocked.
        clickDelayed = false;
        Singleton<UIManager>.Instance.eventSystem.sendNavigationEvents = true;
        base.OnSubmit(eventData);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (clickDelayed)
        {
            clickDelayed = false;
            Singleton<UIManager>.Instance.eventSystem.sendNavigationEvents = true;
        }
    }

    // we override these functions so that we can have rotated up, down, left, right directions.
    public override Selectable FindSelectableOnUp()
    {
        // Explicit links are returned unchanged, so rotation only affects automatic navigation.
        if (navigation.mode == Navigation.Mode.Explicit)
        {
            return navigation.selectOnUp;
        }

        if ((navigation.mode & Navigation.Mode.Vertical) != 0)
        {
            // The direction is rotated with the button, so on a button turned 90 degrees, "up"
            // looks along its rotated up axis.
            return FindSelectable(transform.rotation * Vector3.up);
        }
        else
        {
            return null;
        }
    }

    public override Selectable FindSelectableOnDown()
    {
        if (navigation.mode == Navigation.Mode.Explicit)
        {
            return navigation.selectOnDown;
        }

        if ((navigation.mode & Navigation.Mode.Vertical) != 0)
        {
            return FindSelectable(transform.rotation * Vector3.down);
        }

        return null;
    }

    public override Selectable FindSelectableOnRight()
    {
        if (navigation.mode == Navigation.Mode.Explicit)
        {
            return navigation.selectOnRight;
        }

        if ((navigation.mode & Navigation.Mode.Horizontal) != 0)
        {
            return FindSelectable(transform.rotation * Vector3.right);
        }
        return null;
    }

    public override Selectable FindSelectableOnLeft()
    {
        if (navigation.mode == Navigation.Mode.Explicit)
        {
            return navigation.selectOnLeft;
        }

        if ((navigation.mode & Navigation.Mode.Horizontal) != 0)
        {
            return FindSelectable(transform.rotation * Vector3.left);
        }

        return null;
    }


    /// <summary>
    /// Picks the interactable, navigable selectable that lies furthest along dir relative to its
    /// distance. Positions are compared by each rect's min corner, not by centres. Returns null
    /// when nothing lies ahead.
    /// </summary>
    private Selectable FindSelectable(Vector3 dir)
    {
        Vector3 from = transform.TransformPoint((transform as RectTransform).rect.min);
        float maxScore = float.NegativeInfinity;
        Selectable result = null;
        for (int i = 0; i < Selectable.allSelectablesArray.Length; i++)
        {
            Selectable selectable = Selectable.allSelectablesArray[i];
            if (!(selectable == this) && selectable.IsInteractable() && selectable.navigation.mode != Navigation.Mode.None)
            {
                RectTransform rectTransform = selectable.transform as RectTransform;
                Vector3 position = (rectTransform != null) ? (Vector3)rectTransform.rect.min : Vector3.zero;
                // A selectable without a RectTransform is measured from its local origin.
                Vector3 to = selectable.transform.TransformPoint(position) - from;
                float dot = Vector3.Dot(dir, to);
                // Only candidates strictly in front (positive dot) are kept; anything level with
                // or behind this button is skipped.
                if (dot > 0f)
                {
                    // The dot product over the squared distance favours near, well-aligned
                    // targets: dot 10 at distance 10 scores 0.1, dot 10 at distance 20 scores
                    // 0.025.
                    float score = dot / to.sqrMagnitude;
                    if (score > maxScore)
                    {
                        maxScore = score;
                        result = selectable;
                    }
                }
            }
        }
        return result;
    }

}

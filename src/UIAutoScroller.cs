using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps the selected entry of a scrolling list in view: when one of its selectables is selected,
/// the scroll view glides to that entry's place in the list.
/// </summary>
public class UIAutoScroller : MonoBehaviour
{
    public ScrollRect scrollRect;
    public List<Selectable> selectables = new List<Selectable>();
    public float scrollSpeed = 10f;

    private void Update()
    {
        GameObject selected = Singleton<UIManager>.Instance.eventSystem.currentSelectedGameObject;
        if (selected == null || selectables.Count < 2) return;

        int index = selectables.FindIndex(s => s != null && s.gameObject == selected);
        if (index < 0) return;

        // The first entry is at the top (1), the last at the bottom (0).
        float target = 1f - index / (float)(selectables.Count - 1);
        scrollRect.verticalNormalizedPosition = Mathf.Lerp(scrollRect.verticalNormalizedPosition, target, Mathf.Clamp01(Time.unscaledDeltaTime * scrollSpeed));
    }
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A slider's left or right arrow image: shown while the slider is selected, and dimmed when no
/// further value lies in its direction.
/// </summary>
[RequireComponent(typeof(Image))]
public class UIArrow : MonoBehaviour
{
    public Color enabledColor = Color.white;
    public Color disabledColor = new Color(1f, 1f, 1f, 0.25f);

    private Image image;

    // Fetched on first use: the slider may ask before this arrow's own Awake has run.
    private Image Image
    {
        get { return image != null ? image : image = GetComponent<Image>(); }
    }

    public RectTransform GetRect()
    {
        return transform as RectTransform;
    }

    public void SetEnabled(bool enabled)
    {
        Image.color = enabled ? enabledColor : disabledColor;
    }

    public void SetVisible(bool visible)
    {
        Image.enabled = visible;
    }
}

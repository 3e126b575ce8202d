using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The look of a menu button or slider: colours for the selected and normal states, a bounce when
/// it is used, and the submit burst. It sits beside the Selectable it styles and hears the same
/// select and deselect events.
/// </summary>
public class UIButtonStyle : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    public enum Style
    {
        Normal,
        Dark,
        LightBoolean,
    }

    public Style style;
    public Selectable selectable;
    public TextMeshProUGUI text;

    [Header("Colours")]
    public Color normalColor = new Color(0.95f, 0.95f, 0.95f, 1f);
    public Color selectedColor = new Color(1f, 0.8f, 0.25f, 1f);
    public Color normalTextColor = new Color(0.2f, 0.2f, 0.2f, 1f);
    public Color selectedTextColor = Color.white;
    /// <summary>Text colour of a LightBoolean slider that is switched off (value 0).</summary>
    public Color offTextColor = new Color(0.6f, 0.6f, 0.6f, 1f);

    [System.NonSerialized] public bool isSelected;

    public virtual void Awake()
    {
        if (selectable == null) selectable = GetComponent<Selectable>();
        if (text == null) text = GetComponentInChildren<TextMeshProUGUI>();
    }

    protected virtual void OnEnable()
    {
        // A button re-enabled while it still holds the selection keeps its selected look.
        isSelected = EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;
        UpdateButtonColors();
    }

    public virtual void OnSelect(BaseEventData eventData)
    {
        isSelected = true;
        UpdateButtonColors();

        // Only a selection the user moved to bounces; selections made by code stay still.
        if (Singleton<UIManager>.Instance.UserChangedSelection) Bounce();
    }

    public virtual void OnDeselect(BaseEventData eventData)
    {
        isSelected = false;
        UpdateButtonColors();
    }

    public virtual void UpdateButtonColors()
    {
        if (selectable == null) return;

        if (selectable.image != null) selectable.image.color = isSelected ? selectedColor : normalColor;

        if (text != null)
        {
            UISliderButton slider = selectable as UISliderButton;
            if (style == Style.LightBoolean && slider != null && slider.value == 0 && !isSelected) text.color = offTextColor;
            else text.color = isSelected ? selectedTextColor : normalTextColor;
        }
    }

    /// <summary>
    /// A short scale pop from 1.1 back to 1.
    /// </summary>
    public void Bounce()
    {
        if (!gameObject.activeInHierarchy) return;
        transform.DOComplete();
        transform.localScale = Vector3.one;
        transform.DOScale(1.1f, 0.16f).From();
    }

    /// <summary>
    /// Called by a slider when its value changes (submitted: through a special submit action),
    /// so the colours follow the value and the button reacts.
    /// </summary>
    public void OnValueChanged(bool submitted)
    {
        UpdateButtonColors();
        Bounce();

        if (submitted)
        {
            Singleton<UIManager>.Instance.PlayButtonSubmitPFX(transform as RectTransform, Singleton<ColorManager>.Instance.buttonSubmitColor);
        }
    }
}

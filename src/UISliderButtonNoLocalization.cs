using UnityEngine;

/// <summary>
/// A slider whose value texts are shown as written, not translated (the language choice shows
/// each language's own name).
/// </summary>
public class UISliderButtonNoLocalization : UISliderButton
{
    public string[] valueStrings;

    protected override void UpdateVisuals()
    {
        if (text != null && value >= 0 && value < valueStrings.Length)
        {
            text.text = valueStrings[value];
        }

        if (leftArrow != null)
        {
            leftArrow.SetEnabled(GetNextVisibleValue(value, -1) >= minValue);
        }

        if (rightArrow != null)
        {
            rightArrow.SetEnabled(GetNextVisibleValue(value, 1) <= maxValue);
        }

        if (helperText != null)
        {
            helperText.SetValue(value);
        }

        if (buttonStyle != null)
        {
            buttonStyle.UpdateButtonColors();
        }
    }
}

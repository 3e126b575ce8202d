using I2.Loc;
using TMPro;
using UnityEngine;

/// <summary>
/// Explains a slider's current value: a localized line per value, shown in a text box of the
/// menu.
/// </summary>
public class UIHelperText : MonoBehaviour
{
    public TextMeshProUGUI text;
    public LocalizedString[] helperTerms;

    public void SetValue(int value)
    {
        if (value < 0 || value >= helperTerms.Length) return;
        text.text = LocalizationManager.GetTranslation(helperTerms[value].mTerm);
    }
}

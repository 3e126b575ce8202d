/*
 * After each SetValue, retranslates the localizeTarget text into the language SettingsManager maps
 * the slider value to. It does nothing outside play mode, or when no language string or
 * TextMeshPro text is found.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using I2.Loc;
using TMPro;

public class UISliderButtonLanguage : UISliderButtonNoLocalization
{
    public Localize localizeTarget;
    /// <summary>
    /// Looked up once on first use, then reused.
    /// </summary>
    private TextMeshProUGUI localizeTargetText;

    public override void SetValue(int input, bool sendCallback = true)
    {
        base.SetValue(input, sendCallback);

        TranslateLocalizeTarget();
    }

	public void TranslateLocalizeTarget()
	{
        if (!Application.isPlaying) { return; }

		if (this.localizeTarget != null && this.localizeTargetText == null)
		{
            this.localizeTargetText = this.localizeTarget.GetComponent<TextMeshProUGUI>();
		}
        
        if (this.localizeTarget != null && this.localizeTargetText != null)
        {
			string lang = SettingsManager.Instance.GetLanguageString(this.value);
            if (string.IsNullOrEmpty(lang)) { return; }

			this.localizeTargetText.text = I2.Loc.LocalizationManager.GetTranslation(this.localizeTarget.Term, true, 0, true, false, null, lang);
		}
	}
}

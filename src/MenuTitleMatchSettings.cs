/*
 * Sets the title from the match settings. King of the Hill takes priority over the team flag, and
 * the team flag takes priority over the other match types. Any other match type leaves the text
 * unchanged.
 */
using I2.Loc;
using UnityEngine;

public class MenuTitleMatchSettings : MonoBehaviour
{
	public TMPro.TextMeshProUGUI text;

	public void UpdateTitle()
	{
		if (SettingsManager.Instance.matchType == SettingsManager.MatchType.KingOfTheHill)
		{
			text.text = "KING OF THE HILL";
		}
		else if (SettingsManager.Instance.teamMatch)
		{
			text.text = "TEAM MATCH";
		}
		else if (SettingsManager.Instance.matchType == SettingsManager.MatchType.DeathMatch)
		{
			text.text = "DEATH MATCH";
		}
		else if (SettingsManager.Instance.matchType == SettingsManager.MatchType.GoldenDisc)
		{
			text.text = "GOLDEN BOOMERANG";
		}
	}
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A settings row that only applies to some matches (lives only in free-for-all death matches,
/// friendly fire only in team matches, the seek rows only in hide and seek): it is shown or hidden
/// to suit the match chosen.
/// </summary>
public class UIVariableRow : MonoBehaviour
{
    public List<SettingsManager.MatchType> matchTypes = new List<SettingsManager.MatchType>();
    public bool showInSoloMatch = true;
    public bool showInTeamMatch = true;

    public void TurnOnOff()
    {
        SettingsManager settings = Singleton<SettingsManager>.Instance;
        bool show = matchTypes.Contains(settings.matchType) && (settings.teamMatch ? showInTeamMatch : showInSoloMatch);
        gameObject.SetActive(show);
    }
}

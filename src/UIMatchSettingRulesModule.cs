/*
 * Opens the rules panel and shows badges when settings differ from their defaults. One badge
 * appears when the modifiers differ from a freshly constructed MatchSettings, and the other when
 * the maps preset is not AllMaps. AreModifiersDefaultValues compares only the fields relevant to
 * the current match type.
 */
using UnityEngine;

public class UIMatchSettingRulesModule : UIMatchSettingModule
{
    public GameObject modifiedMatchSettingsBadge;

    public GameObject modifiedMapsBadge;

    public GameObject chooseMapsChoice;

    public override void Enable()
    {
        base.Enable();
        if (this.modifiedMatchSettingsBadge != null)
        {
            this.modifiedMatchSettingsBadge.SetActive(!this.AreModifiersDefaultValues());
        }
        if (this.modifiedMapsBadge != null)
        {
            this.modifiedMapsBadge.SetActive(SettingsManager.Instance.CurrentMapsPreset != MapsPreset.AllMaps);
        }
        // Chosen again after base.Enable, so this panel ignores the remembered selection and
        // always starts on initialSelection.
        UIManager.Instance.SetSelectedGameObject(this.initialSelection);
    }

    /// <summary>
    /// Compares live settings with a new MatchSettings, which serves as the default reference.
    /// Returns false on the first mismatching field group.
    /// </summary>
    private bool AreModifiersDefaultValues()
    {
        MatchSettings matchSettings = SettingsManager.Instance.MatchSettings;
        MatchSettings defaultSettings = new MatchSettings();
        // HideAndSeek checks only its own subset and returns straight away. Powerup and team
        // fields are never examined for it.
        if (SettingsManager.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
        {
            return matchSettings.matchLength == defaultSettings.matchLength && matchSettings.hideAndSeekAttempts == defaultSettings.hideAndSeekAttempts && matchSettings.hideAndSeekTimeLimit == defaultSettings.hideAndSeekTimeLimit && matchSettings.hideAndSeekHideTime == defaultSettings.hideAndSeekHideTime && matchSettings.canRetrieveDiscs == defaultSettings.canRetrieveDiscs && matchSettings.homingEnabled == defaultSettings.homingEnabled && matchSettings.edgeProtection == defaultSettings.edgeProtection;
        }
        // Fields shared by all non-HideAndSeek modes. A mismatch here marks the modifiers as
        // changed before any mode-specific check.
        if (!(matchSettings.autoBalance == defaultSettings.autoBalance && matchSettings.availablePowerups == defaultSettings.availablePowerups && matchSettings.powerupSpawnFrequency == defaultSettings.powerupSpawnFrequency && matchSettings.canCatchTeammatesDiscs == defaultSettings.canCatchTeammatesDiscs && matchSettings.canRetrieveDiscs == defaultSettings.canRetrieveDiscs && matchSettings.canStealOpponentDiscs == defaultSettings.canStealOpponentDiscs && matchSettings.canSwapDiscs == defaultSettings.canSwapDiscs && matchSettings.canThrowDiscs == defaultSettings.canThrowDiscs && matchSettings.dashDisarmsOpponents == defaultSettings.dashDisarmsOpponents && matchSettings.deadDiscsArePublic == defaultSettings.deadDiscsArePublic && matchSettings.discsHaveKnockback == defaultSettings.discsHaveKnockback && matchSettings.homingEnabled == defaultSettings.homingEnabled && matchSettings.edgeProtection == defaultSettings.edgeProtection && matchSettings.matchLength == defaultSettings.matchLength))
        {
            return false;
        }
        // Free-for-all deathmatch also checks the warmup flag, sudden death, the deathmatch
        // victory condition and the lives count.
        if (!SettingsManager.Instance.teamMatch && SettingsManager.Instance.matchType == SettingsManager.MatchType.DeathMatch)
        {
            if (!(matchSettings.includeTutorial == defaultSettings.includeTutorial && matchSettings.suddenDeathTime == defaultSettings.suddenDeathTime && matchSettings.victoryConditionDeathMatch == defaultSettings.victoryConditionDeathMatch && matchSettings.playersHaveLives == defaultSettings.playersHaveLives))
            {
                return false;
            }
        }
        else if (SettingsManager.Instance.teamMatch)
        {
            if (!(matchSettings.includeTutorial == defaultSettings.includeTutorial && matchSettings.friendlyFire == defaultSettings.friendlyFire && matchSettings.teamRevives == defaultSettings.teamRevives && matchSettings.suddenDeathTime == defaultSettings.suddenDeathTime && matchSettings.victoryConditionTeamUp == defaultSettings.victoryConditionTeamUp && matchSettings.edgeProtection == defaultSettings.edgeProtection))
            {
                return false;
            }
        }
        else if (SettingsManager.Instance.matchType == SettingsManager.MatchType.GoldenDisc && matchSettings.victoryConditionGoldenBoomerang != defaultSettings.victoryConditionGoldenBoomerang)
        {
            return false;
        }
        return true;
    }
}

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
            // The badge is shown when any setting that counts for the current match type differs
            // from a newly built MatchSettings, which acts as the default.
            this.modifiedMatchSettingsBadge.SetActive(!this.AreModifiersDefaultValues());
        }
        if (this.modifiedMapsBadge != null)
        {
            // The maps badge shows for any preset other than AllMaps.
            this.modifiedMapsBadge.SetActive(SettingsManager.Instance.CurrentMapsPreset != MapsPreset.AllMaps);
        }
        // Overrides the lastSelection restore in the base Enable, so this panel always opens on
        // initialSelection.
        UIManager.Instance.SetSelectedGameObject(this.initialSelection);
    }

    private bool AreModifiersDefaultValues()
    {
        MatchSettings matchSettings = SettingsManager.Instance.MatchSettings;
        MatchSettings matchSettings2 = new MatchSettings();
        if (SettingsManager.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
        {
            // Hide and Seek compares only its own fields plus match length, pullback, homing and
            // edge protection; its result skips the team and golden disc checks below.
            return matchSettings.matchLength == matchSettings2.matchLength && matchSettings.hideAndSeekAttempts == matchSettings2.hideAndSeekAttempts && matchSettings.hideAndSeekTimeLimit == matchSettings2.hideAndSeekTimeLimit && matchSettings.hideAndSeekHideTime == matchSettings2.hideAndSeekHideTime && matchSettings.canRetrieveDiscs == matchSettings2.canRetrieveDiscs && matchSettings.homingEnabled == matchSettings2.homingEnabled && matchSettings.edgeProtection == matchSettings2.edgeProtection;
        }
        // These fields count for every match type other than Hide and Seek; any one difference
        // marks the settings as modified.
        if (!(matchSettings.autoBalance == matchSettings2.autoBalance && matchSettings.availablePowerups == matchSettings2.availablePowerups && matchSettings.powerupSpawnFrequency == matchSettings2.powerupSpawnFrequency && matchSettings.canCatchTeammatesDiscs == matchSettings2.canCatchTeammatesDiscs && matchSettings.canRetrieveDiscs == matchSettings2.canRetrieveDiscs && matchSettings.canStealOpponentDiscs == matchSettings2.canStealOpponentDiscs && matchSettings.canSwapDiscs == matchSettings2.canSwapDiscs && matchSettings.canThrowDiscs == matchSettings2.canThrowDiscs && matchSettings.dashDisarmsOpponents == matchSettings2.dashDisarmsOpponents && matchSettings.deadDiscsArePublic == matchSettings2.deadDiscsArePublic && matchSettings.discsHaveKnockback == matchSettings2.discsHaveKnockback && matchSettings.homingEnabled == matchSettings2.homingEnabled && matchSettings.edgeProtection == matchSettings2.edgeProtection && matchSettings.matchLength == matchSettings2.matchLength))
        {
            return false;
        }
        // Solo deathmatch also checks the warmup round, sudden death, the deathmatch victory
        // condition and lives.
        if (!SettingsManager.Instance.teamMatch && SettingsManager.Instance.matchType == SettingsManager.MatchType.DeathMatch)
        {
            if (!(matchSettings.includeTutorial == matchSettings2.includeTutorial && matchSettings.suddenDeathTime == matchSettings2.suddenDeathTime && matchSettings.victoryConditionDeathMatch == matchSettings2.victoryConditionDeathMatch && matchSettings.playersHaveLives == matchSettings2.playersHaveLives))
            {
                return false;
            }
        }
        else if (SettingsManager.Instance.teamMatch)
        {
            // Team matches are checked before Golden Disc, so a team Golden Disc match uses the
            // team-up victory condition and never the golden boomerang one.
            if (!(matchSettings.includeTutorial == matchSettings2.includeTutorial && matchSettings.friendlyFire == matchSettings2.friendlyFire && matchSettings.teamRevives == matchSettings2.teamRevives && matchSettings.suddenDeathTime == matchSettings2.suddenDeathTime && matchSettings.victoryConditionTeamUp == matchSettings2.victoryConditionTeamUp && matchSettings.edgeProtection == matchSettings2.edgeProtection))
            {
                return false;
            }
        }
        else if (SettingsManager.Instance.matchType == SettingsManager.MatchType.GoldenDisc && matchSettings.victoryConditionGoldenBoomerang != matchSettings2.victoryConditionGoldenBoomerang)
        {
            return false;
        }
        return true;
    }
}

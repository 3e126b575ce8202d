/*
 * Describes the rules for one match as a serializable object: length, victory condition per mode,
 * powerups, disc and combat toggles, lives, sudden death timing, edge protection and per-mode map
 * choices with lists of disabled levels. The constructor enables every powerup and creates empty
 * disabled-level lists. CopyLevelSetup transfers only the map-related part from another instance
 * and leaves every rule setting untouched.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MatchSettings
{
    public MatchLength matchLength = MatchLength.Medium;

    /// <summary>
    /// Unlike the team-up and golden boomerang conditions, which start as Survival, this one keeps
    /// its enum default value.
    /// </summary>
    public VictoryCondition victoryConditionDeathMatch;
    public VictoryCondition victoryConditionTeamUp = VictoryCondition.Survival;
    public VictoryCondition victoryConditionGoldenBoomerang = VictoryCondition.Survival;

    public PowerupType availablePowerups;
    public PowerupSpawnFrequency powerupSpawnFrequency = PowerupSpawnFrequency.Normal;

    public bool includeTutorial = true;
    public bool canSwapDiscs = true;
    public bool teamRevives = true;
    public bool deadDiscsArePublic = true;

    public bool canStealOpponentDiscs;
    public bool discsHaveKnockback = true;
    public bool homingEnabled = true;
    public bool autoBalance = true;

    public bool canRetrieveDiscs = true;
    public bool canCatchTeammatesDiscs;
    public bool canThrowDiscs = true;

    public bool dashDisarmsOpponents;

    public int playersHaveLives = 1;

    public float suddenDeathTime = 120f;

    public int edgeProtection = 1;

    public bool friendlyFire;

    public MapsPreset mapsPresetDeathmatch = MapsPreset.AllMaps;
    public MapsPreset mapsPresetGoldenDisc = MapsPreset.AllMaps;
    public MapsPreset mapsPresetHideAndSeek = MapsPreset.AllMaps;

    /// <summary>
    /// Levels are identified by int values here; each list is created empty in the constructor, so
    /// a new instance has no disabled levels.
    /// </summary>
    public List<int> disabledDeathmatchLevels;
    public List<int> disabledGoldenDiscLevels;
    public List<int> disabledHideAndSeekLevels;

    public string versionNumber = "0.0.0";


    //Hide and Seek
    public HideAndSeekAttempts hideAndSeekAttempts = HideAndSeekAttempts.Normal;
    public HideAndSeekTimeLimit hideAndSeekTimeLimit = HideAndSeekTimeLimit.Medium;
    public HideAndSeekHideTime hideAndSeekHideTime;


    // Constructor
    public MatchSettings()
    {
        // Every powerup is enabled by default through Powerup.AllPowerups, which is why
        // availablePowerups has no field initializer.
        availablePowerups = Powerup.AllPowerups();

        disabledDeathmatchLevels = new List<int>();
        disabledGoldenDiscLevels = new List<int>();
        disabledHideAndSeekLevels = new List<int>();
    }


    /// <summary>
    /// Copies the three map presets and rebuilds the three disabled-level lists from other's
    /// contents, so later edits to either instance's lists do not affect the other; other and its
    /// three lists must be non-null.
    /// </summary>
    public void CopyLevelSetup(MatchSettings other)
    {
        mapsPresetDeathmatch = other.mapsPresetDeathmatch;
        mapsPresetGoldenDisc = other.mapsPresetGoldenDisc;
        mapsPresetHideAndSeek = other.mapsPresetHideAndSeek;
        disabledDeathmatchLevels = new List<int>(other.disabledDeathmatchLevels);
        disabledGoldenDiscLevels = new List<int>(other.disabledGoldenDiscLevels);
        disabledHideAndSeekLevels = new List<int>(other.disabledHideAndSeekLevels);
    }
}

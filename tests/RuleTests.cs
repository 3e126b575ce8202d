/*
 * Checks settings persistence and scoring through the game's own boot: a setting is changed or a
 * file is written into dataPath, BootToLobby runs again, and SettingsManager.Instance is read
 * back. Files written by hand, one from an older MatchSettings version and two with unreadable
 * JSON, check migration on load and fallback to defaults. The last test plays two rounds with
 * sudden death at zero time and checks the human's match score.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the game rests on: saved data and its defaults, the settings migration, restoring
/// defaults, and scoring.
/// </summary>
public class RuleTests : GameTest
{
    [Fact]
    public void ADrillDiscSwitchedOffStaysOffAfterARestart()
    {
        BootToLobby();
        var settings = SettingsManager.Instance;
        settings.MatchSettings.availablePowerups &= ~PowerupType.DrillDisc;
        // Saving is what lets the change survive the second BootToLobby.
        settings.SaveModifiedMatchSettings(null);

        BootToLobby();
        Assert.False(SettingsManager.Instance.MatchSettings.availablePowerups.HasPowerup(PowerupType.DrillDisc));
    }

    [Fact]
    public void SettingsSavedBeforeTheDrillDiscExistedGetIt()
    {
        Directory.CreateDirectory(dataPath);
        var old = new MatchSettings { versionNumber = "1.3.0" };
        old.availablePowerups &= ~PowerupType.DrillDisc;
        // A version 1.3.0 file without DrillDisc is written; after boot the flag must be set
        // again, so loading this older version adds the drill disc.
        File.WriteAllText(Path.Combine(dataPath, "matchsettings.json"), JsonUtility.ToJson(old));

        BootToLobby();
        Assert.True(SettingsManager.Instance.MatchSettings.availablePowerups.HasPowerup(PowerupType.DrillDisc));
    }

    [Fact]
    public void MissingOrDamagedFilesGiveTheDefaults()
    {
        BootToLobby();
        // With no files present, each value must equal that of a freshly constructed object, and
        // the powerups must be all of them.
        Assert.Equal(new GameOptions().musicVolume, SettingsManager.Instance.GameOptions.musicVolume);
        Assert.Equal(Powerup.AllPowerups(), SettingsManager.Instance.MatchSettings.availablePowerups);
        Assert.Equal(new UnlockedItems().unlockedCharacters, SettingsManager.Instance.UnlockedItems.unlockedCharacters);

        // Both files are invalid JSON; the boot must fall back to defaults and log an error naming
        // options.json.
        File.WriteAllText(Path.Combine(dataPath, "options.json"), "{ not json");
        File.WriteAllText(Path.Combine(dataPath, "unlockeditems.json"), "[");
        BootToLobby();
        Assert.Equal(new GameOptions().musicVolume, SettingsManager.Instance.GameOptions.musicVolume);
        Assert.Equal(new UnlockedItems().unlockedCharacters, SettingsManager.Instance.UnlockedItems.unlockedCharacters);
        Assert.Contains(errors, e => e.Contains("options.json"));
    }

    [Fact]
    public void RestoringTheDefaultMatchSettingsKeepsTheMapsAndSaves()
    {
        BootToLobby();
        var settings = SettingsManager.Instance;
        settings.MatchSettings.friendlyFire = true;
        settings.MatchSettings.mapsPresetDeathmatch = MapsPreset.Custom;
        settings.MatchSettings.disabledDeathmatchLevels.Add(1);
        // Restoring resets friendlyFire but keeps the maps preset and the disabled levels, both in
        // memory and after the reboot.
        settings.RestoreDefaultMatchSettings(null);
        Assert.False(settings.MatchSettings.friendlyFire);
        Assert.Equal(MapsPreset.Custom, settings.MatchSettings.mapsPresetDeathmatch);

        BootToLobby();
        Assert.False(SettingsManager.Instance.MatchSettings.friendlyFire);
        Assert.Contains(1, SettingsManager.Instance.MatchSettings.disabledDeathmatchLevels);
    }

    [Fact]
    public void InAMostPointsMatchAKillScoresAndASuicideCostsAPoint()
    {
        // With sudden death at once the bounds close in; a player left outside dies by itself.
        BootToLobby();
        SettingsManager.Instance.MatchSettings.suddenDeathTime = 0f;
        StartInLevel("Level_Arena", 1);
        var human = Human;
        var bot = Bot(0);
        Place(bot, new Vector2(1f, 1f));
        // The bot sits near the middle at (1, 1) and the human near the edge at (-15, -10), so the
        // closing bounds leave only the human outside.
        Place(human, new Vector2(-15f, -10f));
        Until(() => Logged(human.name + " killed themself"), 20, "no suicide");
        Until(() => Logged("Round 1 winner: " + bot.name), 10, "the round did not end");

        Until(() => GM.gameState == GameManager.GameState.Playing, 30, "no second round");
        // The bot's AI is switched off so it stays still for the swipe.
        bot.GetComponent<PlayerAI>().enabled = false;
        RunSeconds(1.5f);
        Place(human, new Vector2(-1f, -1f));
        SwipeKill(human, bot);
        Until(() => Logged("Round 2 winner: " + human.name), 10, "the kill did not win the round");
        var score = GM.matchScores[human.playerID];
        Assert.Equal(1, score.Points);
        Assert.Equal(1, score.Suicides);
        // One point for the kill less one for the suicide gives a Total of 0.
        Assert.Equal(0, score.Total);
    }
}

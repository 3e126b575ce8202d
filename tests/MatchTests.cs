/*
 * Plays matches from the lobby with one human and bots and follows them through rounds, the
 * scoreboard and the match end, checking scores, awards and the unlocks file the game writes.
 * Waits are bounded by Until in seconds, turned into frames at 60 a second, so 900 allows up to
 * 54000 frames. The playlist test reads the level manager's private playlist by reflection after
 * each build.
 */
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;
using Xunit;

/// <summary>
/// The match flow from the lobby: the playlist, rounds and the scoreboard, the match end with its
/// awards and unlocks, and the other modes.
/// </summary>
public class MatchTests : GameTest
{
    [Fact]
    public void ARoundSpawnsEveryoneScoresTheWinnerAndLeadsToTheNextRound()
    {
        BootToLobby();
        StartMatchFromLobby(3);
        var gm = GameManager.Instance;
        Until(() => gm.gameState == GameManager.GameState.Playing, 10, "the round never started");
        Assert.All(gm.players, p => Assert.Equal(Actor.ActorState.Alive, p.actorState));
        // The z is taken from the box's centre so only each player's x and y are tested against
        // the level bounds.
        Assert.All(gm.players, p => Assert.True(LevelManager.Instance.level.box.bounds.Contains(new Vector3(p.transform.position.x, p.transform.position.y, LevelManager.Instance.level.box.bounds.center.z))));

        Until(() => Showing(UIMenuBase.MenuType.RoundEnd), 120, "the round never ended");
        var rows = Menu(UIMenuBase.MenuType.RoundEnd).GetComponentsInChildren<UIScoreRow>();
        Assert.Equal(4, rows.Length);
        Until(() => !Showing(UIMenuBase.MenuType.RoundEnd), 30, "the scoreboard never closed");
        // Compared once the scoreboard has closed: the points in its four rows must add up to
        // those the game manager keeps.
        Assert.Equal(gm.matchScores.Sum(s => s.Points), rows.Sum(r => r.rowScore.Points));
        Assert.True(gm.matchScores.Sum(s => s.Total) >= 1, "nobody scored the round");

        Until(() => Logged("Round 2: level loaded"), 30, "no second round");
        Until(() => gm.gameState == GameManager.GameState.Playing, 10, "the second round never started");
        AssertNoErrors();
    }

    [Fact]
    public void AMatchOfOneHumanAndThreeBotsRunsToItsEndWithAwardsAndUnlocksSaved()
    {
        BootToLobby();
        StartMatchFromLobby(3);
        var gm = GameManager.Instance;
        Until(() => Showing(UIMenuBase.MenuType.MatchEnd), 900, "the match never ended");

        Assert.Single(gm.matchWinners);
        Assert.True(gm.matchScores[gm.matchWinners[0]].Total >= SettingsManager.Instance.matchScoreGoal);
        Assert.Equal(1, gm.matchScores[gm.matchWinners[0]].Rank);
        Assert.True(Logged("Match winner"));
        Assert.True(gm.players.Sum(p => p.awards.Count) > 0, "no awards were given");
        var cards = ((UIMenuMatchEnd)Menu(UIMenuBase.MenuType.MatchEnd)).uiPlayers.Where(c => c.gameObject.activeInHierarchy);
        Assert.Equal(4, cards.Count());

        Until(() => Logged("Unlocks saved: True"), 10, "the unlocks were not saved");
        // Read straight from the data folder, so the count shows the unlocks reached disk, not
        // only memory.
        var unlocks = JsonUtility.FromJson<UnlockedItems>(File.ReadAllText(Path.Combine(dataPath, "unlockeditems.json")));
        Assert.Equal(1, unlocks.totalMatchesPlayed);
        AssertNoErrors();
    }

    [Fact]
    public void ADlcLevelNeverEntersThePlaylistUnlessItsPackIsOwned()
    {
        BootToLobby();
        var levels = LevelManager.Instance;
        // Five separate builds, each of which must leave out every level that needs a DLC.
        for (int i = 0; i < 5; i++)
        {
            levels.BuildMatchPlaylist(false);
            Assert.DoesNotContain(Playlist(), l => l.requiredDLC != DownloadableContentID.None);
        }

        SteamApps.SetDlcOwnedForTest(new AppId_t(GameManager.Instance.dlcAppIds[(int)DownloadableContentID.JustDessertsPack]), true);
        levels.BuildMatchPlaylist(false);
        Assert.Contains(Playlist(), l => l.requiredDLC == DownloadableContentID.JustDessertsPack);
    }

    /// <summary>
    /// GetField gives null when no such field exists, so a renamed field shows up here as a
    /// NullReferenceException.
    /// </summary>
    static System.Collections.Generic.List<LevelAsset> Playlist() =>
        (System.Collections.Generic.List<LevelAsset>)typeof(LevelManager)
            .GetField("matchPlaylist", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .GetValue(LevelManager.Instance);
}

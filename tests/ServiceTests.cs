/*
 * Exercises the game's use of the Steamworks API and the round-end replay screen in a running
 * game, checking the log, game state, Time.timeScale and UI state. The stats test waits for
 * SteamUpdater's stats, then an achievement from a match award must appear in
 * SteamUserStats.StoredAchievements. The replay test switches recording on and then off across two
 * rounds, and the hint test starts a tutorial match.
 */
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;
using Xunit;

/// <summary>
/// Steam stats, achievements, overlay and friends; replays and the last kill's screenshot; hints
/// and instructions.
/// </summary>
public class ServiceTests : GameTest
{
    [Fact]
    public void SteamStatsArriveAnAwardsAchievementIsStoredAndTheFriendsButtonPausesTheGame()
    {
        BootToLobby();
        Until(() => SteamUpdater.Instance.areLocalStatsValid, 5, "the stats never arrived");

        var award = new MatchAward("Awards/MeleeMaster", AchievementType.MeleeMaster);
        AchievementManager.Instance.UnlockAchievementFromMatchAward(award);
        EngineHost.RunFrames(5);
        Assert.Contains("ACH_MELEEMASTER", SteamUserStats.StoredAchievements);
        Assert.True(Logged("Achievement unlocked! MeleeMaster"));

        JoinAndReady();
        // The state before pausing is kept so resuming can be checked to restore it, with
        // timeScale going from 0 back to 1.
        var state = GM.gameState;
        Submit(Lobby.transform.Find("FriendsButton").GetComponent<UIButton>());
        Assert.True(Logged("Game paused"));
        Assert.Equal(GameManager.GameState.Paused, GM.gameState);
        Assert.Equal(0f, Time.timeScale);
        // Closing the overlay is what must resume the game, with three frames allowed for it.
        SteamFriends.CloseGameOverlay();
        EngineHost.RunFrames(3);
        Assert.True(Logged("Game resumed"));
        Assert.Equal(state, GM.gameState);
        Assert.Equal(1f, Time.timeScale);
        AssertNoErrors();
    }

    [Fact]
    public void WithReplaysOnTheRoundEndSavesAReplayAndWithThemOffShowsTheLastKill()
    {
        BootToLobby();
        SettingsManager.Instance.GameOptions.recordReplays = true;
        StartInLevel("Level_Arena", 1);
        var roundEnd = (UIMenuRoundEnd)Menu(UIMenuBase.MenuType.RoundEnd);
        Bot(0).Die(Actor.DeathType.fall);
        Until(() => Showing(UIMenuBase.MenuType.RoundEnd) && roundEnd.replayButton.interactable, 10, "no replay was offered");
        Submit(roundEnd.replayButton, 5);
        // The replay button must become interactable at round end, and saving must write a .gif
        // somewhere under dataPath.
        Until(() => roundEnd.replayButton.replaySaved, 5, "the replay was not saved");
        Assert.NotEmpty(Directory.GetFiles(dataPath, "*.gif", SearchOption.AllDirectories));

        SettingsManager.Instance.GameOptions.recordReplays = false;
        // Recording is turned off both in the options and in UIManager before the next round.
        UIManager.Instance.SetReplayRecording(false);
        Until(() => GM.gameState == GameManager.GameState.Playing, 30, "no second round");
        RunSeconds(1.5f);
        Place(Human, new Vector2(-4f, -4f));
        SwipeKill(Human, Bot(0));
        Until(() => Showing(UIMenuBase.MenuType.RoundEnd), 10, "the round did not end");
        EngineHost.RunFrames(30);
        Assert.NotNull(UIManager.Instance.replayScreenshot);
        // With recording off, the round end shows the last kill's screenshot as the button's
        // thumbnail, and the button stays non-interactable.
        Assert.Same(UIManager.Instance.replayScreenshot, roundEnd.replayButton.thumbnailReplay.texture);
        Assert.False(roundEnd.replayButton.interactable);
    }

    [Fact]
    public void TheTutorialHintsTheDashAndADroppedInPlayerIsShownTheInstructions()
    {
        BootToLobby();
        StartMatchFromLobby(1, tutorial: true);
        Until(() => GM.gameState == GameManager.GameState.Playing, 10, "the round never started");
        Until(() => Object.FindObjectsOfType<HintBar>().Any(h => h.currentHint == HintBar.HintType.Dash), 10, "no dash hint");

        // conventionMode is set before the drop-in, so the joining player is shown the
        // Instructions menu, which must then close by itself.
        SettingsManager.Instance.GameOptions.conventionMode = true;
        Human.DropInPlayer();
        EngineHost.RunFrames(5);
        Assert.True(Showing(UIMenuBase.MenuType.Instructions));
        Until(() => !Showing(UIMenuBase.MenuType.Instructions), 10, "the instructions did not close");
        AssertNoErrors();
    }
}

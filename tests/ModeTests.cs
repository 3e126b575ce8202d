/*
 * Stages matches in one chosen level, or from the lobby for the tutorial and whole golden disc and
 * hide and seek matches, by placing players, switching bot AI and driving player 0's input. Match
 * settings are changed before the match starts so it begins with them. StartInLevel leaves bots
 * standing still, so kills, throws and swipes land where a test placed them.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Lives, teams and revives, sudden death and collapsing levels, the tutorial, Golden Disc and
/// Hide and Seek.
/// </summary>
public class ModeTests : GameTest
{
    [Fact]
    public void WithLivesADeadPlayerRespawnsUntilItsLivesRunOut()
    {
        BootToLobby();
        SettingsManager.Instance.MatchSettings.playersHaveLives = 3;
        StartInLevel("Level_Arena", 1);
        var human = Human;
        var bot = Bot(0);
        Assert.Equal(3, bot.numLivesLeft);
        // SwipeKill then puts the bot 1.6 to the human's right, at (-2.4, -4).
        Place(human, new Vector2(-4f, -4f));

        SwipeKill(human, bot);
        Assert.True(Logged("Kill scored by " + human.name));
        Until(() => bot.actorState == Actor.ActorState.Alive, 5, "the bot did not respawn");
        // One death takes three lives to two; with 3 lives the bot respawns twice and the third
        // kill ends the round.
        Assert.Equal(2, bot.numLivesLeft);

        // The next swipe waits until the respawn invulnerability is over.
        Until(() => !bot.IsInvulnerable, 6, "the respawned bot stayed invulnerable");
        SwipeKill(human, bot);
        Until(() => bot.actorState == Actor.ActorState.Alive, 5, "the bot did not respawn again");
        Until(() => !bot.IsInvulnerable, 6, "the respawned bot stayed invulnerable");
        SwipeKill(human, bot);
        Until(() => Logged("Round 1 winner: " + human.name), 10, "the round did not end with the last life");
        Assert.Equal(3, human.metadata.MeleeKills);
        AssertNoErrors();
    }

    [Fact]
    public void TeammatesAreNotOpponentsFriendlyFireIsOffAndADeadTeammateIsRevived()
    {
        BootToLobby();
        // Index 1 is the team match, so the human and one bot face the other two.
        Lobby.matchType.SetValue(1);
        StartInLevel("Level_Arena", 3);
        var human = Human;
        var mate = GM.players.First(p => p != human && p.team == human.team);
        var foe = GM.players.First(p => p.team != human.team);
        Assert.False(GM.AreOpponents(human, mate));
        Assert.True(GM.AreOpponents(human, foe));

        // Human and teammate share x 10 with the teammate 6 above, so the upward throw passes
        // through the teammate while the foe is far off; with friendly fire off the teammate
        // lives.
        Place(human, new Vector2(10f, -6f));
        Place(mate, new Vector2(10f, 0f));
        Place(foe, new Vector2(-10f, 6f));
        Throw(Vector2.up);
        RunSeconds(1.5f);
        Assert.Equal(Actor.ActorState.Alive, mate.actorState);

        // SwipeKill puts the teammate 1.6 right of the foe; the human is then moved onto the body
        // to revive it.
        Place(foe, new Vector2(-10f, -6f));
        SwipeKill(foe, mate);
        Place(human, mate.transform.position);
        Until(() => mate.actorState == Actor.ActorState.Alive, 5, "the teammate was not revived");
        AssertNoErrors();
    }

    [Fact]
    public void SuddenDeathShrinksTheBoundsAndTheWorkshopFallsApart()
    {
        BootToLobby();
        // A sudden death time of zero starts it as soon as the round does, which the asserts check
        // right after StartInLevel.
        SettingsManager.Instance.MatchSettings.suddenDeathTime = 0f;
        StartInLevel("Level_Workshop", 1);
        Assert.True(GM.suddenDeathStarted);
        Assert.True(Logged("Sudden death"));
        Until(() => LevelManager.Instance.isLevelBoundaryShrinking, 5, "the bounds did not shrink");
        Until(() => Object.FindObjectsOfType<FallingFloor>().Any(f => f.fallState != FallingFloor.FallState.Idle), 10, "no floor fell");
        AssertNoErrors();
    }

    [Fact]
    public void TheWorkshopDropsAFloorEveryHalfSecondAtThirtyFramesASecond()
    {
        StartInLevel("Level_Workshop", 1);
        Place(Human, new Vector2(-12f, -2f));
        Place(Bot(0), new Vector2(-14f, 2f));
        System.Func<int> dropped = () => Object.FindObjectsOfType<FallingFloor>().Count(f => f.fallState != FallingFloor.FallState.Idle);
        int before = dropped();
        // At 1/30 s a frame, 3 seconds is 90 frames; one floor each half second gives 6, and the
        // range 5 to 7 allows one either way. The finally puts the step back to 1/60 even if the
        // run throws.
        EngineHost.FrameStep = 1f / 30f;
        try { RunSeconds(3f); }
        finally { EngineHost.FrameStep = 1f / 60f; }
        Assert.InRange(dropped() - before, 5, 7);
    }

    [Fact]
    public void TheTutorialRespawnsPlayersUntilItsSwitchIsFlipped()
    {
        BootToLobby();
        StartMatchFromLobby(1, tutorial: true);
        Until(() => GM.gameState == GameManager.GameState.Playing, 10, "the round never started");
        Assert.True(LevelManager.Instance.level.isTutorialLevel);
        Bot(0).GetComponent<PlayerAI>().enabled = false;
        RunSeconds(1.5f);
        var human = Human;

        // Placed at y -13 the human falls and stops being alive, then must respawn, as the
        // tutorial respawns players.
        Place(human, new Vector2(0f, -13f));
        Until(() => human.actorState != Actor.ActorState.Alive, 3, "the player did not fall");
        Until(() => human.actorState == Actor.ActorState.Alive, 6, "no respawn in the tutorial");

        RunSeconds(1f);
        // Placed by the switch and facing up, a swipe flips it.
        Place(human, new Vector2(-8f, 7f));
        human.RotateSnapTo(Vector2.up);
        P0.TapButton("Swipe");
        Until(() => human.hasCompletedTutorial, 2, "the switch was not flipped");

        // With the bot playing again, the tutorial round leads into round 2 and leaves every score
        // at 0 points.
        Bot(0).GetComponent<PlayerAI>().enabled = true;
        Until(() => Logged("Round 2: level loaded"), 120, "the tutorial never ended");
        Assert.False(LevelManager.Instance.level.isTutorialLevel);
        Assert.All(GM.matchScores, s => Assert.Equal(0, s.Points));
        AssertNoErrors();
    }

    [Fact]
    public void AGoldenDiscMatchReachesAWinner()
    {
        BootToLobby();
        SettingsManager.Instance.MatchSettings.matchLength = MatchLength.Short;
        SettingsManager.Instance.MatchSettings.suddenDeathTime = 30f;
        // Index 2 gives Golden Disc here, yet with debugMode on the same index gives Hide and
        // Seek, so the choices depend on that flag when SetValue runs.
        Lobby.matchType.SetValue(2);
        StartMatchFromLobby(1);
        Assert.Equal(SettingsManager.MatchType.GoldenDisc, SettingsManager.Instance.matchType);
        Until(() => Showing(UIMenuBase.MenuType.MatchEnd), 900, "the match never ended");
        Assert.Single(GM.matchWinners);
        Assert.True(Logged("reached the golden goal"));
    }

    [Fact]
    public void AGoldenDiscSwipedAwayMeetsASwipeWithoutError()
    {
        BootToLobby();
        Lobby.matchType.SetValue(2);
        StartInLevel("Level_Arena", 2);
        var human = Human;
        Until(() => GM.activeDiscs.Exists(d => d.IsGoldenDisc), 5, "no golden disc");
        Place(human, GM.activeDiscs.Find(d => d.IsGoldenDisc).transform.position);
        Until(() => human.HasGoldenDisc == Player.HoldingGoldenDisc.IsHolding, 3, "the golden disc was not picked up");
        Place(human, new Vector2(10f, -4f));
        Place(Bot(0), new Vector2(10f, 6f));
        human.RotateSnapTo(Vector2.up);
        P0.SetButton("Throw", true);
        RunSeconds(0.2f);
        P0.SetButton("Throw", false);
        Until(() => human.thrownGoldenDisc != null, 1, "the golden disc was not thrown");
        var golden = human.thrownGoldenDisc;
        // The human is 10 below the bot and faces up, so the thrown disc should come within 4 of
        // it.
        Until(() => Vector2.Distance(golden.transform.position, Bot(0).transform.position) < 4f, 3, "the golden disc missed the bot");
        Bot(0).RotateSnapTo(Vector2.down);
        Bot(0).Attack();
        Until(() => golden.owner == null, 1, "the bot did not swipe the golden disc away");
        // The other bot stands in the ownerless disc's path and swings as it arrives: a parry
        // with nobody to send it back to.
        Vector2 from = golden.transform.position;
        Until(() => Vector2.Distance(golden.transform.position, from) > 0.3f, 1, "the golden disc did not move off");
        // Bot 1 is set 5 along the disc's line of travel from where it was, facing back toward
        // that point.
        Place(Bot(1), from + ((Vector2)golden.transform.position - from).normalized * 5f);
        Bot(1).RotateSnapTo(from - (Vector2)Bot(1).transform.position);
        Until(() => Vector2.Distance(golden.transform.position, Bot(1).transform.position) < 3f, 3, "the golden disc did not reach the other bot");
        Bot(1).Attack();
        RunSeconds(1f);
        AssertNoErrors();
    }

    [Fact]
    public void AHideAndSeekMatchReachesAWinner()
    {
        BootToLobby();
        SettingsManager.Instance.MatchSettings.matchLength = MatchLength.Short;
        SettingsManager.Instance.debugMode = true;
        Lobby.matchType.SetValue(2);
        SettingsManager.Instance.debugMode = false;
        StartMatchFromLobby(2);
        Assert.Equal(SettingsManager.MatchType.HideAndSeek, SettingsManager.Instance.matchType);
        // Seeking must begin within 60 s and the whole match end within 1200 s.
        Until(() => Logged("Hide and Seek phase: Seeking"), 60, "no seeking phase");
        Until(() => Showing(UIMenuBase.MenuType.MatchEnd), 1200, "the match never ended");
        Assert.NotEmpty(GM.matchWinners);
    }
}

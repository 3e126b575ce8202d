using System;
using System.Collections.Generic;
using System.IO;
using Start;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test boots the game through the host's own code, with its saved files in a fresh
/// folder, and runs frames as fast as it can. Errors the game logs are collected.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
    protected readonly List<string> errors = new List<string>();
    protected readonly List<string> logs = new List<string>();

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", dataPath);
        Debug.unityLogger.logEnabled = false;
        Application.logMessageReceived += OnLog;
    }

    void OnLog(string message, string stackTrace, LogType type)
    {
        logs.Add(message);
        if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
            errors.Add(message);
    }

    public virtual void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        EngineHost.Reset();
        if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
    }

    protected static UIMenuBase Menu(UIMenuBase.MenuType type) => UIManager.Instance.GetMenu(type);

    protected static bool Showing(UIMenuBase.MenuType type) => Menu(type) != null && Menu(type).gameObject.activeInHierarchy;

    /// <summary>Boots (or boots again, keeping the saved files) and runs until the lobby shows.</summary>
    protected void BootToLobby()
    {
        GameHost.Boot();
        Assert.True(EngineHost.RunUntil(() => UIManager.InstanceExists && Showing(UIMenuBase.MenuType.Lobby), 60 * 20), "the lobby never showed");
    }

    protected static Rewired.Player P0 => Rewired.ReInput.players.GetPlayer(0);

    /// <summary>Player 0 taps a button and the game runs on long enough to act on it.</summary>
    protected static void Tap(string action, int frames = 20)
    {
        P0.TapButton(action);
        EngineHost.RunFrames(frames);
    }

    /// <summary>Submits a button as the event system does (a button waits a few frames before it acts).</summary>
    protected static void Submit(Component button, int frames = 20)
    {
        UnityEngine.EventSystems.ExecuteEvents.Execute(button.gameObject,
            new UnityEngine.EventSystems.BaseEventData(UnityEngine.EventSystems.EventSystem.current),
            UnityEngine.EventSystems.ExecuteEvents.submitHandler);
        EngineHost.RunFrames(frames);
    }

    protected static UIMenuLobby Lobby => (UIMenuLobby)Menu(UIMenuBase.MenuType.Lobby);

    /// <summary>Player 0 takes a seat in the lobby and readies up.</summary>
    protected static void JoinAndReady()
    {
        Tap("UISubmit");
        Tap("UISubmit");
    }

    /// <summary>
    /// From the lobby: player 0 joins, the bots are chosen, and the start button is pressed. No
    /// tutorial is played unless asked, since only humans can finish it.
    /// </summary>
    protected static void StartMatchFromLobby(int bots, bool tutorial = false)
    {
        SettingsManager.Instance.MatchSettings.includeTutorial = tutorial;
        JoinAndReady();
        Lobby.numberOfBots.SetValue(bots);
        Submit(Lobby.startButton, 30);
        Assert.True(GameManager.Instance.players.Count == bots + 1, "the match did not start");
    }

    protected static GameManager GM => GameManager.Instance;

    protected static Player Human => GM.players.Find(p => p.playerType == PlayerType.Human);

    protected static Player Bot(int i) => GM.players.FindAll(p => p.playerType == PlayerType.Bot)[i];

    /// <summary>
    /// A match in one level (the level asset's own solo flag), with the given powerups on offer,
    /// run until its first round is under way (booting first unless the test has). Bots stand
    /// still unless they are to play.
    /// </summary>
    protected void StartInLevel(string level, int bots, bool botsPlay = false, PowerupType powerups = PowerupType.None)
    {
        if (!UIManager.InstanceExists) BootToLobby();
        foreach (var asset in LevelManager.Instance.levelAssets) asset.soloInPlaylist = asset.path == level;
        SettingsManager.Instance.MatchSettings.availablePowerups = powerups;
        StartMatchFromLobby(bots);
        Until(() => GM.gameState == GameManager.GameState.Playing, 10, "the round never started");
        if (!botsPlay)
            foreach (var p in GM.players)
                if (p.playerType == PlayerType.Bot) p.GetComponent<PlayerAI>().enabled = false;
        RunSeconds(1.5f);
    }

    protected static void Place(Actor actor, Vector2 at)
    {
        actor.transform.position = new Vector3(at.x, at.y, actor.transform.position.z);
        actor.interpolatedTransform.ForgetPreviousTransforms();
        Physics2D.SyncTransforms();
    }

    /// <summary>The victim is put beside the attacker, who turns to it and swipes.</summary>
    protected static void SwipeKill(Player attacker, Player victim)
    {
        Place(victim, (Vector2)attacker.transform.position + Vector2.right * 1.6f);
        attacker.RotateSnapTo(Vector2.right);
        attacker.Attack();
        Until(() => victim.actorState == Actor.ActorState.Dead, 2, victim.name + " was not killed");
    }

    /// <summary>Player 0 aims along the direction while holding throw, then lets go.</summary>
    protected static void Throw(Vector2 direction, float hold = 0.5f)
    {
        P0.SetAxis("MoveHorizontal", direction.x);
        P0.SetAxis("MoveVertical", direction.y);
        P0.SetButton("Throw", true);
        RunSeconds(hold);
        P0.SetButton("Throw", false);
        P0.SetAxis("MoveHorizontal", 0f);
        P0.SetAxis("MoveVertical", 0f);
    }

    protected static void RunSeconds(float seconds) => EngineHost.RunSeconds(seconds);

    protected static void Until(Func<bool> condition, float seconds, string what) =>
        Assert.True(EngineHost.RunUntil(condition, (int)(seconds * 60f)), what);

    protected bool Logged(string text) => logs.Exists(l => l.Contains(text));

    protected void AssertNoErrors() => Assert.True(errors.Count == 0, string.Join("\n", errors));
}

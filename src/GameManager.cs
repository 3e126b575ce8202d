/*
 * Runs a whole match, from building the players to awarding unlocks. StartMatch or Rematch resets
 * the scores in BeginMatch, which starts RunMatch; RunMatch plays RunRound after RunRound until
 * ScoreRound puts a score index into matchWinners, then plays FinishMatch. Each round waits out
 * any pause, clears the last level's leftovers, loads and places everyone, counts down, and then
 * polls IsRoundOver every frame while actors report kills, deaths and golden scores back through
 * the public methods. Scores live in matchScores, indexed by ScoreIndex. roundNumber stamps each
 * delayed coroutine so that one from an earlier round does nothing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Steamworks;

/// <summary>
/// Runs the match: makes the players for the lobby's seats, loads each level of the playlist,
/// spawns and releases the players, keeps the score, decides round and match winners, hands out
/// awards and unlocks, and answers the rules questions the actors ask (opponents, seeker,
/// golden goal, DLC and unlocks).
/// </summary>
public class GameManager : Singleton<GameManager>
{
    /// <summary>
    /// RunRound steps through Loading, Setup, TransitionIn, Playing and TransitionOut in that
    /// order; the overlay handlers can lay Paused over any of them and later put the old state
    /// back.
    /// </summary>
    public enum GameState
    {
        Initialising,
        Intro,
        Loading,
        Setup,
        TransitionIn,
        Playing,
        TransitionOut,
        Paused,
    }

    /// <summary>
    /// Only a Hide and Seek round leaves None. UpdateHideAndSeek walks Hiding, Seeking, Reveal and
    /// back to None, and a return to None during play ends the round.
    /// </summary>
    enum HideAndSeekPhase
    {
        None,
        Hiding,
        Seeking,
        Reveal,
    }

    [Header("State")]
    public GameState gameState = GameState.Initialising;
    /// <summary>
    /// When true, the round skips the getReadyDuration wait and goes straight from TransitionIn to
    /// Playing.
    /// </summary>
    public bool testMode;
    /// <summary>
    /// EndMatch sets this and BeginMatch clears it.
    /// </summary>
    [HideInInspector] public bool abortLoading;
    /// <summary>
    /// Reset at each round's Setup. Once true, a DeathMatch level's bounds shrink and the golden
    /// goal starts to fall.
    /// </summary>
    [HideInInspector] public bool suddenDeathStarted;
    /// <summary>
    /// Cleared at the start of every match.
    /// </summary>
    [HideInInspector] public bool decoysInMatch;

    [Header("Prefabs")]
    public Player playerPrefab;
    public Decoy decoyPrefab;
    public Disc discPrefab;
    public List<Character> characterPrefabs = new List<Character>();
    public HealthBar healthBarPrefab;
    public HintBar hintBarPrefab;
    /// <summary>
    /// The canvas rect the health and hint bars are made under.
    /// </summary>
    public RectTransform barsRoot;
    public VFXRico VFXRico;
    [HideInInspector] public VFXRico newVFXRico;
    public GameObject impactLine;
    public GameObject impactLineMini;

    [Header("Colours")]
    public Color goldenDiscColor = new Color(1f, 0.78f, 0.2f);
    /// <summary>
    /// A lazy cache behind characterColors. Once built it is never rebuilt, so later changes to
    /// characterPrefabs don't reach it.
    /// </summary>
    Color[][] _characterColors;

    [Header("Timing")]
    public float getReadyDuration = 1.5f;
    /// <summary>
    /// Seconds of unscaled time, counted only while Playing, between the round ending and its
    /// scoring.
    /// </summary>
    public float roundEndDelay = 1.5f;
    /// <summary>
    /// Length of the Reveal phase that follows Seeking.
    /// </summary>
    public float revealDuration = 3f;
    /// <summary>
    /// How fast (per second) the golden goal falls toward SettingsManager.goalTimeMin in sudden
    /// death.
    /// </summary>
    public float goldenGoalFallRate = 0.25f;

    [Header("Unlocks")]
    public int matchesPerCharacterUnlock = 3;
    /// <summary>
    /// Hat n needs n times this much total progress. For example, with 4, the third hat needs a
    /// totalProgress of 12.
    /// </summary>
    public int progressPerHatUnlock = 4;

    [Header("Steam")]
    /// <summary>
    /// The store's app id of each DownloadableContentID, indexed by its value (None has none).
    /// </summary>
    public uint[] dlcAppIds = { 0, 1001, 1002 };

    [Header("Match")]
    public List<Player> players = new List<Player>();
    /// <summary>
    /// Indexed by ScoreIndex. In a team match it has 3 slots (teams 0 to 2); otherwise it has the
    /// largest playerID plus one slots, and ids nobody holds leave slots unused.
    /// </summary>
    public List<MatchScore> matchScores = new List<MatchScore>();
    /// <summary>
    /// The score indexes of the winners. As soon as it is non-empty, RunMatch stops playing rounds.
    /// </summary>
    public List<int> matchWinners = new List<int>();
    /// <summary>
    /// The target for the current round. It starts at goalTimeStart and can fall during sudden
    /// death.
    /// </summary>
    [HideInInspector] public float goldenGoalScore;

    /// <summary>
    /// CleanupRound empties the disc, decoy and powerup lists at each round; ClearMatch empties the
    /// explosive and fire lists.
    /// </summary>
    [HideInInspector] public List<Disc> activeDiscs = new List<Disc>();
    [HideInInspector] public List<Decoy> activeDecoys = new List<Decoy>();
    [HideInInspector] public List<GameObject> activeExplosives = new List<GameObject>();
    [HideInInspector] public List<GameObject> activeFires = new List<GameObject>();
    [HideInInspector] public List<GameObject> spawnedPowerups = new List<GameObject>();

    /// <summary>
    /// One bar per player, made in CreatePlayer and destroyed only in ClearMatch.
    /// </summary>
    Dictionary<Player, HealthBar> healthBars = new Dictionary<Player, HealthBar>();
    /// <summary>
    /// One bar per decoy owner, reused by each later decoy of that player.
    /// </summary>
    Dictionary<Player, HealthBar> decoyHealthBars = new Dictionary<Player, HealthBar>();
    List<HintBar> hintBars = new List<HintBar>();
    /// <summary>
    /// Dead players with a Respawn still pending. They still count as in the fight and as a side
    /// left standing.
    /// </summary>
    HashSet<Player> respawning = new HashSet<Player>();
    /// <summary>
    /// Goes up at the start of each round's load. Delayed coroutines compare it with the round they
    /// were started in.
    /// </summary>
    int roundNumber;
    /// <summary>
    /// Whoever first reached the golden goal this round. Once set it is not overwritten, and it
    /// ends a Golden Disc round.
    /// </summary>
    Player goldenWinner;
    GoldenTotem goldenTotem;
    Player seeker;
    /// <summary>
    /// Goes up once per Hide and Seek round. players[seekerTurn % players.Count] is the seeker, so
    /// with 4 players the rounds go through indexes 0, 1, 2, 3, 0.
    /// </summary>
    int seekerTurn;
    /// <summary>
    /// Seconds left in the current Hide and Seek phase, counted down in scaled time by
    /// UpdateHideAndSeek.
    /// </summary>
    float phaseTimer;
    HideAndSeekPhase phase;
    /// <summary>
    /// The state and time scale from before the overlay opened, put back by OnGameOverlayClosed.
    /// </summary>
    GameState stateBeforePause;
    float timeScaleBeforePause = 1f;

    /// <summary>
    /// Each character's colours by team (0 none, 1 and 2), indexed by Actor.characterID, which is
    /// the character type's value; read from the character prefabs.
    /// </summary>
    public Color[][] characterColors
    {
        get
        {
            // Row i is filled from the prefab of the CharacterType whose value is i. A type with
            // no prefab gets white for all three teams.
            if (_characterColors == null)
            {
                _characterColors = new Color[System.Enum.GetValues(typeof(CharacterType)).Length][];
                for (int i = 0; i < _characterColors.Length; i++)
                {
                    Character prefab = GetCharacterPrefab((CharacterType)i);
                    _characterColors[i] = prefab != null
                        ? new Color[] { prefab.colorDefault, prefab.colorTeamOne, prefab.colorTeamTwo }
                        : new Color[] { Color.white, Color.white, Color.white };
                }
            }
            return _characterColors;
        }
    }

    /// <summary>
    /// Actors read these to act by phase. All three are false outside Hide and Seek, because only a
    /// Hide and Seek round calls StartPhase.
    /// </summary>
    public bool IsInHidingPhase
    {
        get { return phase == HideAndSeekPhase.Hiding; }
    }

    public bool IsInSeekingPhase
    {
        get { return phase == HideAndSeekPhase.Seeking; }
    }

    public bool IsInRevealPhase
    {
        get { return phase == HideAndSeekPhase.Reveal; }
    }

    #region Boot

    /// <summary>
    /// Called once by Startup when the game scene is up: applies the saved key bindings and
    /// controller options and loads the unlocks; the menus come up next.
    /// </summary>
    public void Setup()
    {
        SettingsManager settings = Singleton<SettingsManager>.Instance;
        settings.ApplyKeyBindings();
        settings.ApplyControllerOptions();
        settings.LoadUnlockedItems(null);
        // Intro is also the state EndMatch goes back to.
        gameState = GameState.Intro;
        Debug.Log("GameManager ready");
    }

    /// <summary>
    /// Puts Rewired back to its starting assignments and applies the saved bindings again.
    /// </summary>
    public void ResetRewired()
    {
        Rewired.ReInput.Reset();
        // Applied after the reset, so the saved bindings sit on top of the restored starting
        // assignments.
        Singleton<SettingsManager>.Instance.ApplyKeyBindings();
    }

    public bool DoesPlayerHaveValidJoystick(Rewired.Player rewiredPlayer)
    {
        // Counts as valid only when at least one joystick is assigned; a null Rewired player gives
        // false.
        return rewiredPlayer != null && rewiredPlayer.controllers.joystickCount > 0;
    }

    public void OnGameOverlayActivated()
    {
        // A second activation while already paused returns here, so the saved state and time scale
        // stay the ones from before the first pause, not Paused and 0.
        if (gameState == GameState.Paused)
        {
            return;
        }

        stateBeforePause = gameState;
        timeScaleBeforePause = Time.timeScale;
        gameState = GameState.Paused;
        Time.timeScale = 0f;
        Debug.Log("Game paused");
    }

    public void OnGameOverlayClosed()
    {
        // The state comes back only if still Paused, but the time scale is put back either way.
        if (gameState == GameState.Paused)
        {
            gameState = stateBeforePause;
        }
        Time.timeScale = timeScaleBeforePause;
        Debug.Log("Game resumed");
    }

    #endregion

    #region Unlocks and DLC

    /// <summary>
    /// Asks the store whether the pack is owned; the base game (None) always is. logIfLocked
    /// writes a line when a locked pack is asked about.
    /// </summary>
    public bool IsDLCUnlocked(DownloadableContentID dlc, bool logIfLocked = true)
    {
        if (dlc == DownloadableContentID.None)
        {
            return true;
        }

        // dlcAppIds is indexed by the enum value, so StreetFoodPack (value 2) reads dlcAppIds[2];
        // each pack needs its id at its own position.
        bool owned = SteamApps.BIsDlcInstalled(new AppId_t(dlcAppIds[(int)dlc]));
        if (!owned && logIfLocked)
        {
            Debug.Log("DLC not owned: " + dlc);
        }
        return owned;
    }

    public bool IsCharacterUnlocked(CharacterType characterType)
    {
        // Unlocked means present in the saved list of unlocked characters.
        return Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacters.Contains(characterType);
    }

    public int NumHatsUnlockedForCharacter(CharacterType characterType)
    {
        // A character with no hats entry has 0 hats.
        UnlockedCharacterHats hats = Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats.Find(h => h.characterType == characterType);
        return hats != null ? hats.unlockedHats.Count : 0;
    }

    public Character GetCharacterPrefab(CharacterType characterType)
    {
        // Null prefab entries are skipped. Gives the first match, or null when no prefab has that
        // type.
        return characterPrefabs.Find(c => c != null && c.characterType == characterType);
    }

    #endregion

    #region Match

    /// <summary>
    /// Starts a match from the lobby: one player per ready seat, bots for the other seats, the
    /// match length, the playlist and the scores; then runs the rounds.
    /// </summary>
    public void StartMatch()
    {
        SettingsManager settings = Singleton<SettingsManager>.Instance;
        UIMenuLobby lobby = Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.Lobby) as UIMenuLobby;

        // Clears out players and bars left from an earlier match before the seats are read.
        ClearMatch();

        foreach (UILobbyPlayer seat in lobby.uiPlayers)
        {
            // Only Ready seats become human players, and each keeps its seat's playerID.
            if (seat.readyState == UILobbyPlayer.ReadyState.Ready)
            {
                CreatePlayer(seat.playerID, seat.team, PlayerType.Human, seat.character, seat.rewiredPlayer);
            }
        }
        // Counts humans only, because it is set before any bot is added.
        settings.numPlayers = players.Count;

        for (int i = 0; i < settings.numBots; i++)
        {
            // Each bot takes the lowest free playerID. For example, with humans 0 and 2 the first
            // bot gets 1 and the next gets 3.
            int id = 0;
            while (players.Exists(p => p.playerID == id))
            {
                id++;
            }

            // A bot takes an unlocked character nobody is playing. When none is left it falls back
            // to any prefab's character, and repeats are allowed.
            List<CharacterType> free = characterPrefabs.Select(c => c.characterType)
                .Where(t => IsCharacterUnlocked(t) && !players.Exists(p => p.character.characterType == t)).ToList();
            if (free.Count == 0)
            {
                free = characterPrefabs.Select(c => c.characterType).ToList();
            }
            CharacterType type = free[Random.Range(0, free.Count)];

            HatType hat = HatType.None;
            UnlockedCharacterHats hats = settings.UnlockedItems.unlockedCharacterHats.Find(h => h.characterType == type);
            // Bots wear one of their character's unlocked hats, picked at random, only when the
            // option is on and the character has a hats entry.
            if (settings.GameOptions.botsWearHats && hats != null)
            {
                hat = (HatType)hats.unlockedHats[Random.Range(0, hats.unlockedHats.Count)];
            }

            // The prefab stands in for a lobby choice: SetupCharacter reads only its type and hat.
            int team = settings.teamMatch ? (players.Count(p => p.team == 1) <= players.Count(p => p.team == 2) ? 1 : 2) : 0;
            // In a team match the bot joins the smaller team, team 1 on a tie, so teams 1, 1, 2
            // send the next bot to team 2. The shared prefab carries the bot's hat only while
            // CreatePlayer runs, and its own hat is put back right after.
            Character prefab = GetCharacterPrefab(type);
            HatType prefabHat = prefab.equippedHat;
            prefab.equippedHat = hat;
            CreatePlayer(id, team, PlayerType.Bot, prefab, null);
            prefab.equippedHat = prefabHat;
        }
        // Sorted by id so list order matches the seats. Spawn points and the seeker order both go
        // by list index.
        players.Sort((a, b) => a.playerID.CompareTo(b.playerID));

        Debug.Log(string.Format("Match started: {0}{1}, {2} players, {3} bots", settings.matchType, settings.teamMatch ? " (teams)" : "", settings.numPlayers, settings.numBots));
        BeginMatch(false);
    }

    /// <summary>
    /// Plays again with the same players: fresh scores and a new playlist.
    /// </summary>
    public void Rematch()
    {
        // Stops whatever coroutine is running, such as the match-end screen, and keeps the same
        // players for BeginMatch.
        StopAllCoroutines();
        Debug.Log("Rematch");
        BeginMatch(true);
    }

    /// <summary>
    /// Stops the match and removes everything it made: level, players, decoys, discs, bars.
    /// </summary>
    public void EndMatch()
    {
        // Coroutines stop first so no round moves on. CleanupRound then unparents and hides the
        // players before the level unloads, and ClearMatch destroys them after.
        StopAllCoroutines();
        abortLoading = true;
        CleanupRound();
        Singleton<LevelManager>.Instance.UnloadCurrentLevel();
        ClearMatch();
        gameState = GameState.Intro;
        Debug.Log("Match ended");
    }

    /// <summary>
    /// Destroys every player and every bar and empties the score lists. Discs, decoys and powerups
    /// are left to CleanupRound.
    /// </summary>
    void ClearMatch()
    {
        Singleton<TimeKeeper>.Instance.ResetTimeScale();
        foreach (Player player in players)
        {
            Destroy(player.gameObject);
        }
        foreach (HealthBar bar in healthBars.Values.Concat(decoyHealthBars.Values))
        {
            Destroy(bar.gameObject);
        }
        foreach (HintBar bar in hintBars)
        {
            Destroy(bar.gameObject);
        }
        players.Clear();
        healthBars.Clear();
        decoyHealthBars.Clear();
        hintBars.Clear();
        matchScores.Clear();
        matchWinners.Clear();
        activeExplosives.Clear();
        activeFires.Clear();
    }

    /// <summary>
    /// characterID is the CharacterType value, which matches the rows of characterColors. Humans
    /// get their PlayerInput bound to the Rewired player and bots get a PlayerAI added. Each player
    /// gets a health bar that follows their transform and a hint bar under barsRoot.
    /// </summary>
    void CreatePlayer(int playerID, int team, PlayerType playerType, Character character, Rewired.Player rewiredPlayer)
    {
        Player player = Instantiate(playerPrefab);
        player.name = "Player" + playerID;
        player.playerID = playerID;
        player.characterID = (int)character.characterType;
        player.team = team;
        player.playerType = playerType;
        player.SetupCharacter(character);
        player.WipeMetadata();

        if (playerType == PlayerType.Human)
        {
            player.GetComponent<PlayerInput>().Init(rewiredPlayer);
        }
        else
        {
            player.gameObject.AddComponent<PlayerAI>();
        }

        HealthBar healthBar = Instantiate(healthBarPrefab, barsRoot);
        healthBar.Init(player, player.transform);
        healthBars[player] = healthBar;

        HintBar hintBar = Instantiate(hintBarPrefab, barsRoot);
        hintBar.Init(player);
        hintBars.Add(hintBar);

        players.Add(player);
    }

    void BeginMatch(bool rematch)
    {
        SettingsManager settings = Singleton<SettingsManager>.Instance;
        abortLoading = false;
        decoysInMatch = false;
        settings.tieBreaker = false;
        roundNumber = 0;
        seekerTurn = 0;
        matchWinners.Clear();
        matchScores.Clear();
        // For example, a free-for-all with ids 0, 1 and 3 makes 4 slots, and slot 2 stays unused.
        int scoreSlots = settings.teamMatch ? 3 : players.Max(p => p.playerID) + 1;
        for (int i = 0; i < scoreSlots; i++)
        {
            matchScores.Add(new MatchScore());
        }

        foreach (Player player in players)
        {
            player.WipeMetadata();
            player.awards.Clear();
        }
        if (settings.matchType == SettingsManager.MatchType.HideAndSeek)
        {
            // The shuffle sets the seeker order for the whole match, since seekerTurn walks the
            // list in order.
            Chance.Shuffle(players);
        }

        settings.PrepareMatchLength();
        if (settings.matchType == SettingsManager.MatchType.GoldenDisc)
        {
            settings.SetupGoldenDisc();
        }
        // The rematch flag is passed on so the playlist can be built for a rematch.
        Singleton<LevelManager>.Instance.BuildMatchPlaylist(rematch);
        Debug.Log("Match score goal: " + settings.matchScoreGoal);

        StartCoroutine(RunMatch());
    }

    /// <summary>
    /// A tie-breaker adds no winner, so it simply means another trip round this loop.
    /// </summary>
    IEnumerator RunMatch()
    {
        while (matchWinners.Count == 0)
        {
            yield return StartCoroutine(RunRound());
        }

        yield return StartCoroutine(FinishMatch());
    }

    #endregion

    #region Round

    IEnumerator RunRound()
    {
        SettingsManager settings = Singleton<SettingsManager>.Instance;
        LevelManager levelManager = Singleton<LevelManager>.Instance;
        bool hideAndSeek = settings.matchType == SettingsManager.MatchType.HideAndSeek;

        // The round moves on only once a pause (the overlay) is over, so it never writes over it.
        while (gameState == GameState.Paused)
        {
            yield return null;
        }
        // roundNumber goes up before CleanupRound, which makes any pending Respawn or golden disc
        // spawn from the last round stale.
        gameState = GameState.Loading;
        roundNumber++;
        CleanupRound();

        // The load runs on the LevelManager, so it can still tidy up after itself if the match is
        // stopped (EndMatch stops this coroutine) while it runs.
        yield return levelManager.StartCoroutine(levelManager.LoadNewLevel());
        // InitNewLevel runs on this manager, so EndMatch's StopAllCoroutines stops it too.
        yield return StartCoroutine(levelManager.InitNewLevel());
        Level level = levelManager.level;
        Debug.Log(string.Format("Round {0}: level loaded: {1}", roundNumber, levelManager.currentScene));

        while (gameState == GameState.Paused)
        {
            yield return null;
        }
        gameState = GameState.Setup;
        suddenDeathStarted = false;
        goldenWinner = null;
        // Every round starts from the full golden goal, even after sudden death lowered it.
        goldenGoalScore = settings.goalTimeStart;
        // Can be null on a level without a totem; the golden methods check for that before using
        // it.
        goldenTotem = FindObjectOfType<GoldenTotem>();
        // The post-increment means round 1 of a match uses players[0] as seeker.
        seeker = hideAndSeek ? players[seekerTurn++ % players.Count] : null;
        phase = HideAndSeekPhase.None;

        for (int i = 0; i < players.Count; i++)
        {
            // Spawn points wrap round when players outnumber them: with 5 players and 4 points,
            // player 4 uses point 0. Every player is put at depth Actor.zPos.
            Vector3 spawn = level.playerSpawnPoints[i % level.playerSpawnPoints.Count].position;
            players[i].transform.SetPositionAndRotation(new Vector3(spawn.x, spawn.y, Actor.zPos), Quaternion.identity);
            players[i].gameObject.SetActive(true);
        }

        // A frame for players that never ran yet to Start (find their parts) before Init.
        yield return null;
        while (gameState == GameState.Paused)
        {
            yield return null;
        }
        foreach (Player player in players)
        {
            // Hide and Seek players start without discs. The second argument is true only in the
            // first round of the match.
            player.Init(hideAndSeek ? 0 : level.playerStartingDiscs, roundNumber == 1);
            PlayerAI ai = player.GetComponent<PlayerAI>();
            if (ai != null)
            {
                ai.InitPathSettings();
                ai.Init();
            }
            Singleton<Camera3D>.Instance.AddCameraTarget(player.transform, 1f, 0f);
        }

        if (hideAndSeek)
        {
            int[] attemptsPerHider = { 1, 2, 3 };
            // The attempts setting picks a number per hider, multiplied by the number of hiders.
            // For example, setting 1 with 4 players gives 2 × 3 = 6 attempts.
            seeker.seekAttemptsRemaining = attemptsPerHider[(int)settings.MatchSettings.hideAndSeekAttempts] * (players.Count - 1);
            seeker.ShowSeekerPFX();
            Debug.Log(string.Format("Seeker: {0} with {1} attempts", seeker.name, seeker.seekAttemptsRemaining));
        }

        foreach (Player player in players)
        {
            player.GetReady();
        }
        // Respawns may still land during TransitionIn, as Respawn accepts both this state and
        // Playing.
        gameState = GameState.TransitionIn;
        if (!testMode)
        {
            yield return new WaitForSeconds(getReadyDuration);
        }

        gameState = GameState.Playing;
        foreach (Player player in players)
        {
            player.Go();
        }
        levelManager.StartMovingObjects();
        levelManager.StartSpawningPowerups();
        if (settings.matchType == SettingsManager.MatchType.GoldenDisc)
        {
            // The first golden disc is spawned one second into play.
            SpawnGoldenDisc(1f);
        }
        if (hideAndSeek)
        {
            float[] hideTimes = { 10f, 15f, 20f };
            // The hide time comes from the setting index, so index 0 means 10 seconds of hiding.
            StartPhase(HideAndSeekPhase.Hiding, hideTimes[(int)settings.MatchSettings.hideAndSeekHideTime]);
        }

        // Counts scaled time, and only in frames spent in Playing.
        float roundTime = 0f;
        while (!IsRoundOver())
        {
            yield return null;
            if (gameState != GameState.Playing)
            {
                continue;
            }

            // Sudden death: deathmatch bounds shrink to the middle, and the golden goal falls.
            roundTime += Time.deltaTime;
            // A negative suddenDeathTime turns sudden death off, and it never starts in Hide and
            // Seek.
            if (!suddenDeathStarted && !hideAndSeek && settings.MatchSettings.suddenDeathTime >= 0f && roundTime >= settings.MatchSettings.suddenDeathTime)
            {
                suddenDeathStarted = true;
                if (settings.matchType == SettingsManager.MatchType.DeathMatch)
                {
                    levelManager.StartShrinkingLevelBoundary(level.box.transform.position, true);
                }
                Debug.Log("Sudden death");
            }
            if (suddenDeathStarted && settings.matchType == SettingsManager.MatchType.GoldenDisc)
            {
                // For example, a goal of 10 with a rate of 0.25 falls to 8 after 8 seconds of
                // sudden death, and never goes below goalTimeMin.
                goldenGoalScore = Mathf.Max(SettingsManager.goalTimeMin, goldenGoalScore - goldenGoalFallRate * Time.deltaTime);
            }
            if (hideAndSeek)
            {
                UpdateHideAndSeek();
            }
        }

        // A moment to see the last kill land before the round is scored.
        float wait = 0f;
        while (wait < roundEndDelay)
        {
            yield return null;
            if (gameState == GameState.Playing)
            {
                // Unscaled time, so slow motion doesn't stretch the pause. It counts only while
                // Playing, so an overlay pause doesn't use it up.
                wait += Time.unscaledDeltaTime;
            }
        }

        gameState = GameState.TransitionOut;
        phase = HideAndSeekPhase.None;
        // Normal speed comes back before scoring and the round-end screen.
        Singleton<TimeKeeper>.Instance.ResetTimeScale();
        ScoreRound();

        yield return StartCoroutine((Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.RoundEnd) as UIMenuRoundEnd).ShowRoundEnd());
    }

    bool IsRoundOver()
    {
        switch (Singleton<SettingsManager>.Instance.matchType)
        {
            case SettingsManager.MatchType.GoldenDisc:
                // Players report hold times (or golden kills) themselves; a kills goal is
                // checked here.
                Player killsWinner = players.Find(p => p.goldenDiscKills >= goldenGoalScore);
                if (goldenWinner == null && killsWinner != null && Singleton<SettingsManager>.Instance.GetVictoryCondition == VictoryCondition.Kills)
                {
                    WinGoldenRound(killsWinner);
                }
                return goldenWinner != null;

            case SettingsManager.MatchType.HideAndSeek:
                // Over when the reveal has run out, or when every hider has been found.
                return phase == HideAndSeekPhase.None || (IsInSeekingPhase && !players.Exists(p => p != seeker && IsInTheFight(p)));

            default:
                // The round ends when one side or none is left. A respawning player keeps their
                // side in, so a team match whose last team 2 player is waiting to respawn goes on.
                return OpponentsLeftStandingNow(true) <= 1;
        }
    }

    /// <summary>
    /// Scores the round that just ended and decides whether the match is won.
    /// </summary>
    void ScoreRound()
    {
        SettingsManager settings = Singleton<SettingsManager>.Instance;
        // Survivors are the players alive or waiting to respawn, in list order.
        List<Player> survivors = players.FindAll(IsInTheFight);
        string roundWinner = "nobody";

        // The warm-up (tutorial) round scores nothing.
        if (Singleton<LevelManager>.Instance.level.isTutorialLevel)
        {
            roundWinner = "nobody (warm-up)";
        }
        else if (settings.matchType == SettingsManager.MatchType.GoldenDisc)
        {
            // The golden winner takes one point and one LastPlayerStanding.
            matchScores[ScoreIndex(goldenWinner)].Points++;
            goldenWinner.metadata.LastPlayerStanding++;
            roundWinner = goldenWinner.name;
        }
        else if (settings.matchType == SettingsManager.MatchType.HideAndSeek)
        {
            // Hiders still hidden at the end score one each; the seeker scored per hider found.
            foreach (Player hider in survivors.Where(p => p != seeker))
            {
                matchScores[ScoreIndex(hider)].Points++;
                hider.metadata.LastPlayerStanding++;
            }
            // Only the hiders' win shows in the log; the seeker's points came in during the round
            // through AddPlayerKill.
            roundWinner = survivors.Exists(p => p != seeker) ? "hiders" : seeker.name;
        }
        else if (survivors.Count > 0)
        {
            // Every survivor is credited as standing, but only survivors[0] scores. In a team
            // match they all share one team slot, so that team gains exactly one point. When Kills
            // decides the match, points come from AddPlayerKill instead, and with no survivors
            // nobody scores.
            foreach (Player survivor in survivors)
            {
                survivor.metadata.LastPlayerStanding++;
            }
            if (settings.GetVictoryCondition != VictoryCondition.Kills)
            {
                matchScores[ScoreIndex(survivors[0])].Points++;
            }
            roundWinner = settings.teamMatch ? "team " + survivors[0].team : survivors[0].name;
        }
        Debug.Log(string.Format("Round {0} winner: {1}", roundNumber, roundWinner));

        bool penalties = settings.matchType == SettingsManager.MatchType.DeathMatch && settings.GetVictoryCondition == VictoryCondition.Kills;
        foreach (MatchScore score in matchScores)
        {
            // Penalties apply only in a kills DeathMatch: 5 kills, 1 suicide and 1 team kill give
            // a total of 3, and a total never drops below 0.
            score.Total = Mathf.Max(0, score.Points - (penalties ? score.Suicides + score.TeamKills : 0));
        }
        UpdateRanks();
        Debug.Log("Scores: " + string.Join(", ", ScoreIndexes().Select(i => i + "=" + matchScores[i].Total)));

        // The match is won by the one best total at or past the goal; Hide and Seek shares a win
        // between equal totals, other modes play a tie-breaker round.
        int best = ScoreIndexes().Max(i => matchScores[i].Total);
        List<int> leaders = ScoreIndexes().Where(i => matchScores[i].Total == best).ToList();
        // Below the goal, nobody wins and the match plays on. A tie at or past the goal sets
        // tieBreaker, and matchWinners stays empty, so RunMatch plays another round.
        if (best >= settings.matchScoreGoal)
        {
            if (leaders.Count == 1 || settings.matchType == SettingsManager.MatchType.HideAndSeek)
            {
                matchWinners.AddRange(leaders);
                // In a team match every player on the winning team gets WinMatch.
                foreach (Player player in players.Where(p => leaders.Contains(ScoreIndex(p))))
                {
                    player.WinMatch();
                }
            }
            else
            {
                settings.tieBreaker = true;
                Debug.Log("Tie-breaker round");
            }
        }
    }

    /// <summary>
    /// Takes everything the last round left out of the game scene before the next level.
    /// </summary>
    void CleanupRound()
    {
        phase = HideAndSeekPhase.None;
        respawning.Clear();
        // A copy is iterated so the loop holds up even if GetPickedUp changes activeDiscs.
        foreach (Disc disc in activeDiscs.ToArray())
        {
            disc.GetPickedUp();
        }
        activeDiscs.Clear();
        foreach (Decoy decoy in activeDecoys)
        {
            Singleton<Camera3D>.Instance.RemoveCameraTarget(decoy.transform);
            // Decoys go back to their pool instead of being destroyed. Their health bars are kept
            // for reuse.
            decoy.gameObject.Recycle();
        }
        activeDecoys.Clear();
        foreach (GameObject powerup in spawnedPowerups)
        {
            Destroy(powerup);
        }
        spawnedPowerups.Clear();
        // Players wait out of play until they are placed on the next level: one riding a moving
        // floor is its child and would be unloaded with it.
        foreach (Player player in players)
        {
            player.transform.SetParent(null, true);
            player.gameObject.SetActive(false);
            // The player's decoy link is dropped along with the decoy.
            player.decoy = null;
            Singleton<Camera3D>.Instance.RemoveCameraTarget(player.transform);
        }
    }

    #endregion

    #region Scoring

    /// <summary>
    /// In a team match teammates share their team's slot; otherwise each player owns the slot of
    /// their playerID.
    /// </summary>
    int ScoreIndex(Player player)
    {
        return Singleton<SettingsManager>.Instance.teamMatch ? player.team : player.playerID;
    }

    IEnumerable<int> ScoreIndexes()
    {
        // Only the slots some player holds, each once, so unused slots are never scored or ranked.
        return players.Select(ScoreIndex).Distinct();
    }

    void UpdateRanks()
    {
        foreach (int i in ScoreIndexes())
        {
            // Rank is 1 plus the number of slots strictly ahead, so ties share a rank: totals 5, 5
            // and 3 give ranks 1, 1 and 3.
            matchScores[i].Rank = 1 + ScoreIndexes().Count(j => matchScores[j].Total > matchScores[i].Total);
        }
    }

    public void AddPlayerKill(Player killer, bool areOpponents)
    {
        SettingsManager settings = Singleton<SettingsManager>.Instance;
        // The statues react even in the warm-up, because this comes before the tutorial check.
        Singleton<LevelManager>.Instance.level.MakeStatuesReactToKill();
        Debug.Log("Kill scored by " + killer.name + (areOpponents ? "" : " (team kill)"));

        // The warm-up (tutorial) round scores nothing.
        if (Singleton<LevelManager>.Instance.level.isTutorialLevel)
        {
            return;
        }
        // In Hide and Seek only the seeker's kills during Seeking score. In a kills DeathMatch an
        // opponent kill scores a point and a team kill is kept for the penalty. Other modes change
        // no score here.
        if (settings.matchType == SettingsManager.MatchType.HideAndSeek)
        {
            if (killer == seeker && IsInSeekingPhase)
            {
                matchScores[ScoreIndex(killer)].Points++;
            }
        }
        else if (settings.matchType == SettingsManager.MatchType.DeathMatch && settings.GetVictoryCondition == VictoryCondition.Kills)
        {
            if (areOpponents)
            {
                matchScores[ScoreIndex(killer)].Points++;
            }
            else
            {
                matchScores[ScoreIndex(killer)].TeamKills++;
            }
        }
    }

    /// <summary>
    /// A player fell to their death with nobody to blame: no penalty.
    /// </summary>
    public void AddPlayerDeath(Player player)
    {
        Debug.Log(player.name + " died");
    }

    public void AddPlayerSuicide(Player player)
    {
        SettingsManager settings = Singleton<SettingsManager>.Instance;
        Debug.Log(player.name + " killed themself");
        // Suicides count only where penalties apply, in a kills DeathMatch.
        if (settings.matchType == SettingsManager.MatchType.DeathMatch && settings.GetVictoryCondition == VictoryCondition.Kills)
        {
            matchScores[ScoreIndex(player)].Suicides++;
        }
    }

    public bool IsLeadingPlayer(Player player)
    {
        int mine = matchScores[ScoreIndex(player)].Total;
        // Leading means a total above 0 and strictly above every other slot, so a tie for first
        // leads nobody.
        return mine > 0 && ScoreIndexes().All(i => i == ScoreIndex(player) || matchScores[i].Total < mine);
    }

    public bool IsALosingPlayer(Player player, int pointsBehind)
    {
        // For example, with the best at 7, this player at 4 and pointsBehind 3, the player counts
        // as losing.
        return ScoreIndexes().Max(i => matchScores[i].Total) - matchScores[ScoreIndex(player)].Total >= pointsBehind;
    }

    public Player GetPlayerWithMostPowerups(bool aliveOnly)
    {
        // If nobody is alive, the search falls back to all players. On equal counts the earliest
        // in list order wins, since OrderByDescending keeps the list order.
        IEnumerable<Player> candidates = players.Where(p => !aliveOnly || p.actorState != Actor.ActorState.Dead);
        if (!candidates.Any())
        {
            candidates = players;
        }
        return candidates.OrderByDescending(p => p.powerupHistory.Count).First();
    }

    #endregion

    #region Opponents, deaths and respawns

    public bool AreOpponents(Actor a, Actor b)
    {
        // A decoy stands for its owner, so a player and their own decoy are never opponents.
        Player playerA = (a is Decoy) ? (a as Decoy).owner : a as Player;
        Player playerB = (b is Decoy) ? (b as Decoy).owner : b as Player;
        if (a == b || (playerA != null && playerA == playerB))
        {
            return false;
        }
        // An actor with no player behind it is an opponent of every actor but itself.
        if (playerA == null || playerB == null)
        {
            return true;
        }
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
        {
            // In Hide and Seek only the seeker and a hider are opponents; two hiders never are.
            return playerA == seeker || playerB == seeker;
        }
        return !Singleton<SettingsManager>.Instance.teamMatch || playerA.team != playerB.team;
    }

    public bool AreOpponents(Actor actor, Projectile projectile)
    {
        // A projectile without an owner counts as an opponent of everyone.
        return projectile.owner == null || AreOpponents(actor, projectile.owner);
    }

    /// <summary>
    /// How many sides (players, or teams in a team match, or seeker and hiders) still have someone
    /// standing; with includeRespawning a player waiting to respawn still counts.
    /// </summary>
    public int OpponentsLeftStandingNow(bool includeRespawning = false)
    {
        // For example, a free-for-all with 3 players alive gives 3, and a team match with only
        // team 1 players alive gives 1.
        return players.Where(p => p.actorState != Actor.ActorState.Dead || (includeRespawning && respawning.Contains(p)))
            .Select(Side).Distinct().Count();
    }

    int Side(Player player)
    {
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
        {
            // In Hide and Seek the seeker is side 0 and all hiders make up side 1.
            return player == seeker ? 0 : 1;
        }
        return Singleton<SettingsManager>.Instance.teamMatch ? player.team : player.playerID;
    }

    bool IsInTheFight(Player player)
    {
        return player.actorState != Actor.ActorState.Dead || respawning.Contains(player);
    }

    public void RespawnPlayer(Player player, float delay)
    {
        // The player joins respawning at once, so they still count as standing during the delay.
        // The coroutine is stamped with the current round.
        respawning.Add(player);
        StartCoroutine(Respawn(player, delay, roundNumber));
    }

    IEnumerator Respawn(Player player, float delay, int round)
    {
        yield return new WaitForSeconds(delay);
        // The respawn is dropped if the round changed, if CleanupRound already cleared respawning,
        // or if play is neither Playing nor TransitionIn. When the round still matches, the player
        // leaves respawning here even if the state check then drops the respawn.
        if (round != roundNumber || !respawning.Remove(player) || (gameState != GameState.Playing && gameState != GameState.TransitionIn))
        {
            yield break;
        }

        // The player is unparented before being placed, in case they died riding a moving floor.
        player.transform.SetParent(null, true);
        player.transform.position = Singleton<LevelManager>.Instance.FindRandomPlayerRespawnPoint();
        player.Init(0, false, true);
        PlayerAI ai = player.GetComponent<PlayerAI>();
        if (ai != null)
        {
            ai.Init();
        }
        Singleton<Camera3D>.Instance.AddCameraTarget(player.transform, 1f, 0f);
    }

    public HealthBar GetPlayerHealthBar(Player player)
    {
        // Both lookups give null when that player has no bar.
        HealthBar bar;
        healthBars.TryGetValue(player, out bar);
        return bar;
    }

    public HealthBar GetDecoyHealthBar(Player owner)
    {
        HealthBar bar;
        decoyHealthBars.TryGetValue(owner, out bar);
        return bar;
    }

    #endregion

    #region Decoys

    /// <summary>
    /// Makes a decoy of the player where they stand, which dashes off to the side on its own.
    /// </summary>
    public void CreateDecoy(Player player)
    {
        // Taken from the pool at the player's position and rotation, and given the player's
        // identity so scoring and sides treat it as theirs.
        Decoy decoy = decoyPrefab.Spawn(player.transform.position, player.transform.rotation);
        decoy.owner = player;
        decoy.playerID = player.playerID;
        decoy.characterID = player.characterID;
        decoy.team = player.team;
        decoy.playerType = player.playerType;
        // Of the player's powerups, the decoy carries only MoveFaster and Shield.
        decoy.activePowerup = player.activePowerup & (PowerupType.MoveFaster | PowerupType.Shield);
        decoy.SetupCharacter(player.character);
        decoy.Init(player.HasDiscs);
        decoy.GetComponent<DecoyInput>().Init();
        DecoyAI ai = decoy.GetComponent<DecoyAI>();
        ai.InitPathSettings();
        ai.Init();
        // The dash goes along the player's facing turned 90 degrees either way about z, chosen at
        // random, so it runs off to the left or the right.
        ai.ForceDash(Quaternion.Euler(0f, 0f, Random.value < 0.5f ? 90f : -90f) * player.transform.up);

        player.decoy = decoy;
        activeDecoys.Add(decoy);
        Singleton<Camera3D>.Instance.AddCameraTarget(decoy.transform, 1f, 0.25f);

        // The owner's decoy bar is made once and then pointed at each new decoy, with pips showing
        // the player's lives.
        HealthBar bar = GetDecoyHealthBar(player);
        if (bar == null)
        {
            bar = Instantiate(healthBarPrefab, barsRoot);
            decoyHealthBars[player] = bar;
        }
        bar.Init(player, decoy.transform);
        bar.UpdatePips(player.numLivesLeft);
        Debug.Log(player.name + " made a decoy");
    }

    public void KillDecoy(Player player)
    {
        // Only a live decoy still in activeDecoys is killed, as out of bounds; the player's link
        // is cleared either way.
        if (player.decoy != null && player.decoy.actorState != Actor.ActorState.Dead && activeDecoys.Contains(player.decoy))
        {
            player.decoy.Die(Actor.DeathType.outofbounds);
        }
        player.decoy = null;
    }

    #endregion

    #region Golden Disc

    public void SpawnGoldenDisc(float delay)
    {
        // The spawn is stamped with the current round so a late one from an earlier round does
        // nothing.
        StartCoroutine(SpawnGoldenDiscAfter(delay, roundNumber));
    }

    IEnumerator SpawnGoldenDiscAfter(float delay, int round)
    {
        yield return new WaitForSeconds(delay);
        // Nothing spawns if the round changed, if play isn't Playing, or if someone has already
        // won the golden goal.
        if (round != roundNumber || gameState != GameState.Playing || goldenWinner != null)
        {
            yield break;
        }

        Vector3 point;
        // When the level finds no suitable disc point, a player respawn point is used.
        if (!Singleton<LevelManager>.Instance.FindSuitableDiscSpawnPoint(out point))
        {
            point = Singleton<LevelManager>.Instance.FindRandomPlayerRespawnPoint();
        }
        Disc disc = discPrefab.Spawn(point, Quaternion.identity);
        // The disc starts with no owner and no movement.
        disc.DiscOwner = null;
        disc.throwDirection = Vector2.zero;
        disc.aimPower = 0f;
        activeDiscs.Add(disc);
        disc.Init(true, false, true);
        Debug.Log("Golden disc spawned");
    }

    /// <summary>
    /// Called every playing frame for each player with their golden score (hold time or golden
    /// kills): the holder's progress fills the totem, and the first to reach the goal wins the
    /// round.
    /// </summary>
    public void UpdateGoldenDiscScore(Player player, float score, bool isHolding)
    {
        // Only the first to reach the goal wins, and later calls never replace them. Below the
        // goal, only the holder's progress goes to the totem, with negative scores shown as 0.
        if (goldenWinner == null && score >= goldenGoalScore)
        {
            WinGoldenRound(player);
        }
        else if (isHolding && goldenTotem != null)
        {
            goldenTotem.SetPlayerTime(player.characterID, Mathf.Max(0f, score), goldenGoalScore);
        }
    }

    void WinGoldenRound(Player player)
    {
        goldenWinner = player;
        if (goldenTotem != null)
        {
            goldenTotem.WinRound(player.characterID);
        }
        Debug.Log(player.name + " reached the golden goal");
    }

    #endregion

    #region Hide and Seek

    public bool IsPlayerSeeker(Player player)
    {
        // Also checks the mode, so the seeker picked in a Hide and Seek round never counts in
        // other modes.
        return player == seeker && Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek;
    }

    public bool IsNextSeekerABot()
    {
        // seekerTurn has already moved past this round's seeker, so this is the player picked next
        // round.
        return players[seekerTurn % players.Count].playerType == PlayerType.Bot;
    }

    /// <summary>
    /// A seeker's throw or swipe used an attempt; with none left the seeking ends shortly.
    /// </summary>
    public void OnSeekAttempted(int attemptsRemaining)
    {
        Debug.Log("Seek attempts remaining: " + attemptsRemaining);
        if (attemptsRemaining == 0 && IsInSeekingPhase)
        {
            // Seeking is cut to at most 2 more seconds: 20 seconds left becomes 2, while 1 second
            // left stays 1.
            phaseTimer = Mathf.Min(phaseTimer, 2f);
        }
    }

    void StartPhase(HideAndSeekPhase newPhase, float duration)
    {
        phase = newPhase;
        phaseTimer = duration;
        Debug.Log("Hide and Seek phase: " + newPhase);
    }

    void UpdateHideAndSeek()
    {
        // Scaled time, called only in Playing frames. A new phase starts from its full length, so
        // any time the old phase overran is not carried over.
        phaseTimer -= Time.deltaTime;
        if (phaseTimer > 0f)
        {
            return;
        }

        if (phase == HideAndSeekPhase.Hiding)
        {
            float[] seekTimes = { 30f, 45f, 60f };
            // The seek time comes from the setting index, so index 2 gives 60 seconds.
            StartPhase(HideAndSeekPhase.Seeking, seekTimes[(int)Singleton<SettingsManager>.Instance.MatchSettings.hideAndSeekTimeLimit]);
        }
        else if (phase == HideAndSeekPhase.Seeking)
        {
            StartPhase(HideAndSeekPhase.Reveal, revealDuration);
            // Only hiders still alive are revealed.
            foreach (Player hider in players.Where(p => p != seeker && p.actorState == Actor.ActorState.Alive))
            {
                hider.RevealHider();
            }
        }
        else
        {
            // Back to None, which IsRoundOver takes as the end of the round.
            phase = HideAndSeekPhase.None;
        }
    }

    #endregion

    #region Match end

    IEnumerator FinishMatch()
    {
        SettingsManager settings = Singleton<SettingsManager>.Instance;
        // Winners are logged as team numbers in a team match, otherwise as the names of the
        // players with those ids.
        Debug.Log("Match winner: " + string.Join(", ", matchWinners.Select(i => settings.teamMatch ? "team " + i : players.Find(p => p.playerID == i).name)));

        foreach (Player player in players)
        {
            // Teammates share their team slot, so they all get the same final score.
            player.metadata.FinalScore = matchScores[ScoreIndex(player)].Total;
        }
        // Awards are given before unlocks because UpdateUnlocks counts each human's awards as
        // progress.
        GiveAwards();
        UpdateUnlocks();

        yield return StartCoroutine((Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.MatchEnd) as UIMenuMatchEnd).ShowMatchEnd());
    }

    /// <summary>
    /// Winners get the win award; each other award goes to the one player with the highest
    /// tally for it, up to three awards a player.
    /// </summary>
    void GiveAwards()
    {
        // The win award is handed out first, so it counts toward each winner's limit of three.
        foreach (Player player in players.Where(p => matchWinners.Contains(ScoreIndex(p))))
        {
            player.awards.Add(new MatchAward("Awards/" + AchievementType.WinAMatch, AchievementType.WinAMatch));
        }

        AwardBest(AchievementType.Survivor, m => m.LastPlayerStanding);
        AwardBest(AchievementType.GoldenHands, m => m.TimeHoldingGoldenDisc);
        AwardBest(AchievementType.MasterOfDisguise, m => m.TimeDisguised);
        AwardBest(AchievementType.MeleeMaster, m => m.MeleeKills);
        AwardBest(AchievementType.Sharpshooter, m => m.ThrowKills);
        AwardBest(AchievementType.Demolitionist, m => m.ExplosiveKills);
        AwardBest(AchievementType.Firestarter, m => m.FireKills);
        AwardBest(AchievementType.Deflector, m => m.Deflections + m.Blocks);
        AwardBest(AchievementType.Catcher, m => m.DiscsCaught);
        AwardBest(AchievementType.Collector, m => m.PowerupsCollected);
        // Tallied as 1 or 0, so this goes only to the single player who never died.
        AwardBest(AchievementType.Untouchable, m => m.Deaths == 0 ? 1f : 0f);

        foreach (Player player in players)
        {
            foreach (MatchAward award in player.awards)
            {
                Debug.Log(string.Format("Award: {0} - {1}", player.name, award.achievementType));
            }
        }
    }

    void AwardBest(AchievementType type, System.Func<PlayerMetadata, float> tally)
    {
        // An award goes only to a single clear best above zero; ties give nobody the award. For
        // example, melee kills of 3, 3 and 1 give none. Awards are tried in the order GiveAwards
        // lists them, so when a player already has three, a later one passes them by.
        float best = players.Max(p => tally(p.metadata));
        List<Player> top = players.FindAll(p => tally(p.metadata) == best);
        if (best > 0f && top.Count == 1 && top[0].awards.Count < 3)
        {
            top[0].awards.Add(new MatchAward("Awards/" + type, type));
        }
    }

    /// <summary>
    /// Counts the match, unlocks the next locked character every few matches and the next hat
    /// (for every character) every few points of progress, and saves.
    /// </summary>
    void UpdateUnlocks()
    {
        UnlockedItems unlocks = Singleton<SettingsManager>.Instance.UnlockedItems;
        // totalMatchesPlayed and the character counter each go up once per match.
        unlocks.totalMatchesPlayed++;
        unlocks.matchesPlayedSinceLastCharacterUnlock++;
        // A match is worth one point, plus one for each award a human earned.
        unlocks.totalProgress += 1 + players.Where(p => p.playerType == PlayerType.Human).Sum(p => p.awards.Count);

        if (unlocks.matchesPlayedSinceLastCharacterUnlock >= matchesPerCharacterUnlock)
        {
            // With nothing locked, FirstOrDefault returns default(CharacterType), and the check
            // below adds it only if it is not already in the list.
            CharacterType locked = characterPrefabs.Select(c => c.characterType).FirstOrDefault(t => !unlocks.unlockedCharacters.Contains(t));
            if (!unlocks.unlockedCharacters.Contains(locked))
            {
                unlocks.unlockedCharacters.Add(locked);
                unlocks.newCharactersToHighlight.Add(locked);
                // The counter starts again only when a character is actually unlocked.
                unlocks.matchesPlayedSinceLastCharacterUnlock = 0;
                if (!unlocks.unlockedCharacterHats.Exists(h => h.characterType == locked))
                {
                    // A newly unlocked character starts with every hat unlocked so far.
                    UnlockedCharacterHats hats = new UnlockedCharacterHats(locked);
                    hats.unlockedHats.AddRange(unlocks.hatTypesUnlockedSoFar);
                    unlocks.unlockedCharacterHats.Add(hats);
                }
                Debug.Log("Character unlocked: " + locked);
            }
        }

        // Every hat but the winner's crown can be unlocked.
        for (HatType hat = HatType.Cap; hat < HatType.Crown && unlocks.totalProgress >= (unlocks.hatTypesUnlockedSoFar.Count + 1) * progressPerHatUnlock; hat++)
        {
            // Hat types are tried from Cap upward, stopping once progress falls short of the next
            // threshold. Each new hat raises the threshold, and held hats are skipped. With 4 per
            // hat and progress 9, two hats are unlocked and the third needs 12.
            if (!unlocks.hatTypesUnlockedSoFar.Contains((int)hat))
            {
                unlocks.hatTypesUnlockedSoFar.Add((int)hat);
                foreach (UnlockedCharacterHats hats in unlocks.unlockedCharacterHats)
                {
                    // Every character that has a hats entry gets the new hat.
                    hats.unlockedHats.Add((int)hat);
                }
                Debug.Log("Hat unlocked: " + hat);
            }
        }

        Debug.Log(string.Format("Matches played: {0}, progress: {1}", unlocks.totalMatchesPlayed, unlocks.totalProgress));
        // Saved after every match; the callback only logs the result.
        Singleton<SettingsManager>.Instance.SaveUnlockedItems(saved => Debug.Log("Unlocks saved: " + saved));
    }

    #endregion
}

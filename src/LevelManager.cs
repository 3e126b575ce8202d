/*
 * Runs the level side of a match: it builds a shuffled playlist of level assets, loads each level
 * scene additively and sets it up, then serves the rest of the game with boundary, hazard,
 * spawn-point and pathfinding queries. BuildMatchPlaylist must run before LoadNewLevel, which must
 * finish before InitNewLevel, because InitNewLevel reads the `level` found by the load and the
 * powerup queue created during playlist building. While the game state is Playing, Update does
 * three jobs each frame: it rebuilds AI paths that a graph change has flagged, makes timed powerup
 * spawn attempts, and animates a shrinking boundary. Spawn attempts stay blocked after
 * InitNewLevel until StartSpawningPowerups sets a real start time. The boundary collider, the
 * pathfinding graphs and the powerup pool are shared state that many of these methods read and
 * change.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Pathfinding;

public class LevelManager : Singleton<LevelManager>
{
    /// <summary>
    /// currentScene holds the scene path of the loaded level, or is empty when none is loaded. It
    /// is set before the additive load starts and cleared only after an unload completes, and
    /// GetCurrentLevelIndex matches it against each asset's path.
    /// </summary>
    [Header("Scene loading")]
    public string currentScene = string.Empty;
    /// <summary>
    /// Set by LoadNewLevel to the first Level object found after the scene loads. Most queries here
    /// dereference it without a null check, so they must only run once a level is loaded.
    /// </summary>
    public Level level;
    public List<LevelAsset> levelAssets;
    /// <summary>
    /// These entries are dropped in BuildMatchPlaylist only when the platform is Switch, custom
    /// maps are off and at least one bot is in the match.
    /// </summary>
    public List<LevelAsset> switchIncompatibleLevels;
    /// <summary>
    /// Goes false when LoadNewLevel starts and true once the scene is loaded and `level` is found.
    /// It stays false if the load returns early on abort, on a single match winner or on an empty
    /// playlist.
    /// </summary>
    public bool nextLevelLoaded = true;

    /// <summary>
    /// The ordered levels for the current match. LoadNewLevel reads it at matchIndex modulo its
    /// Count, so the match cycles through the list when it runs past the end.
    /// </summary>
    [SerializeField] List<LevelAsset> matchPlaylist = new List<LevelAsset>();
    /// <summary>
    /// Index of the next playlist entry to load. BuildMatchPlaylist resets it to 0 and LoadNewLevel
    /// advances it after each non-tutorial load. InitNewLevel also uses it to scale how many
    /// powerups a level may give out.
    /// </summary>
    public int matchIndex;

    /// <summary>
    /// The collider that stands in for the live play area. InitNewLevel copies size, position,
    /// rotation and offset from level.box, and the shrink animation then changes its size and
    /// position during play.
    /// </summary>
    public BoxCollider2D levelBoundary;
    public LevelBoundaryLine levelBoundaryLine;
    public ParticleSystem shrinkingBoundsMarker;
    /// <summary>
    /// While true and the game is Playing, Update animates the boundary.
    /// StartShrinkingLevelBoundary sets it and StopShrinkingLevelBoundary clears it.
    /// </summary>
    public bool isLevelBoundaryShrinking;
    /// <summary>
    /// Stores the player passed to StartShrinkingLevelBoundary. InitNewLevel resets it to null.
    /// </summary>
    public Player levelBoundaryOwner;
    /// <summary>
    /// Maps normalized shrink time (0 to 1) to the interpolation factor used for both size and
    /// corner positions.
    /// </summary>
    public AnimationCurve shrinkCurve;
    /// <summary>
    /// Start and target sizes are captured when a shrink begins. The start size is also reset in
    /// InitNewLevel, and the target size is always the 10 by 10 square.
    /// </summary>
    Vector2 levelBoundaryStartSize;
    Vector2 levelBoundaryShrunkSize;
    /// <summary>
    /// Corner arrays use GetBoxCorners order. Update interpolates only corners 0 and 2, the
    /// diagonal pair, and takes their midpoint as the new center.
    /// </summary>
    Vector2[] levelBoundaryStartCorners = new Vector2[4];
    Vector2[] levelBoundaryShrunkCorners = new Vector2[4];
    float levelBoundaryShrinkTimer;
    /// <summary>
    /// Duration is the start width divided by this speed. For example, a 42-unit-wide boundary
    /// shrinks over 42 / 7 = 6 seconds.
    /// </summary>
    const float levelBoundaryShrinkSpeed = 7f;
    /// <summary>
    /// Holds 6 until the first shrink, after which each StartShrinkingLevelBoundary call recomputes
    /// it from the current width.
    /// </summary>
    float levelBoundaryShrinkDuration = 6f;
    /// <summary>
    /// Side length of the square the boundary shrinks to. FindRandomPlayerRespawnPoint also uses it
    /// as the exclusion radius around the golden disc.
    /// </summary>
    const float levelBoundaryShrunkWidth = 10f;

    /// <summary>
    /// pathfinder is the scene's AstarPath component. Rescans and graph updates go through it, and
    /// Update checks it for queued updates before rebuilding paths.
    /// </summary>
    [Header("Pathfinding")]
    public AstarPath pathfinder;
    /// <summary>
    /// Set by graph updates and consumed by Update. Path rebuilding waits until no graph update is
    /// queued, so AIs test their paths against the updated nodes.
    /// </summary>
    bool recreatePathsNextOpportunity;
    /// <summary>
    /// Grid nodes that received custom teleportal connections. The next ConnectTeleportalPaths
    /// clears their links before rebuilding, so old links do not pile up.
    /// </summary>
    List<GridNode> teleportalNodeLinks;

    /// <summary>
    /// Any sample point that overlaps none of the floorLayers counts as a hazard in every hazard
    /// query below.
    /// </summary>
    [Header("Hazards")]
    public LayerMask floorLayers;
    /// <summary>
    /// A point overlapping these layers rejects fire in CanFireSpawnAt.
    /// </summary>
    public LayerMask extinguishingLayers;
    /// <summary>
    /// Scratch buffer of 9 sample points shared by HazardContactPoints and IsPointOnSolidGround.
    /// Each call overwrites it, so its contents are only valid within a single call.
    /// </summary>
    Vector2[] hazardCollisionPoints = new Vector2[9];

    /// <summary>
    /// Each powerup type appears once here. BuildPossiblePowerups keeps the ones enabled in the
    /// match settings, in this order, to form possiblePowerups.
    /// </summary>
    List<PowerupType> powerupProbabilities = new List<PowerupType>()
    {
        PowerupType.ExplosiveDisc,
        PowerupType.MultiDisc,
        PowerupType.TeleportDisc,
        PowerupType.FireDisc,
        PowerupType.SlimeDisc,
        PowerupType.MoveFaster,
        PowerupType.DashThroughWalls,
        PowerupType.Disguise,
        PowerupType.ExtraDisc,
        PowerupType.Shield,
        PowerupType.ControlledDisc,
        PowerupType.ShrinkingBounds,
        PowerupType.Decoy,
        PowerupType.DrillDisc
    };
    /// <summary>
    /// possiblePowerups is the pool SelectRandomPower draws from. CyclePossiblePowerups moves
    /// granted types out of it and back again through removedPowerups.
    /// </summary>
    [Header("Powerups")]
    public List<PowerupType> possiblePowerups;
    /// <summary>
    /// Scratch copy of the pool that SelectRandomPower rebuilds and narrows on each call.
    /// </summary>
    public List<PowerupType> usefulPowerups;
    /// <summary>
    /// FIFO queue of recently granted types held out of the pool. It is created in
    /// BuildPossiblePowerups, and InitNewLevel reads its Count, so a playlist must be built before
    /// a level is initialised.
    /// </summary>
    Queue<PowerupType> removedPowerups;
    public GameObject powerupPrefab;
    public LayerMask powerupSpawnAvoidLayersClose;
    public LayerMask powerupSpawnAvoidLayersFar;
    [SerializeField] float powerupSpawnDelay; //Time in seconds between spawning each powerup
    /// <summary>
    /// At most this many spawned powerups may exist at once before AttemptToSpawnPowerup skips.
    /// </summary>
    int maxSpawnedPowerups = 1;
    /// <summary>
    /// Subtracted from matchIndex when computing the per-level threshold in normal matches.
    /// BuildMatchPlaylist sets it to 4 or 1, and the Fast spawn frequency sets it to 1.
    /// </summary>
    int lastMatchIndexBeforePowerupsSpawn = 3;
    /// <summary>
    /// Counts powerups granted this match. SelectRandomPower increments it unless the ReverseInputs
    /// bonus replaces the pick, and AttemptToSpawnPowerup stops once it reaches the threshold.
    /// </summary>
    int powerupsCollectedSoFar;
    /// <summary>
    /// Per-level spawn counters, reset by InitNewLevel.
    /// </summary>
    int powerupsSpawnedThisRound;
    int powerupSpawnAttemptsThisRound;
    /// <summary>
    /// Ceiling on powerupsCollectedSoFar for the current level, computed in InitNewLevel. A value
    /// at or below the current count blocks all spawning.
    /// </summary>
    [SerializeField] float powerupsCollectedThreshold;
    /// <summary>
    /// Update measures the spawn delay from this time. InitNewLevel sets it to float.MaxValue and
    /// StartSpawningPowerups replaces it.
    /// </summary>
    float timeOfLastPowerupSpawnAttempt;
    public List<Transform> powerupSpawnPoints = new List<Transform>();
    /// <summary>
    /// Out target for FindSuitablePowerupSpawnPoint during AttemptToSpawnPowerup.
    /// </summary>
    Vector2 powerupSpawnPoint;
    IEnumerator powerupSpawner;

    /// <summary>
    /// levelChunks lists level subsections that can be switched on and off.
    /// </summary>
    [Header("Deprecated stuff")]
    public GameObject[] levelChunks; //Some levels have subsections that can be turned on and off
    /// <summary>
    /// The graph-update methods below also treat a nonzero value here as a reason to update
    /// pathfinding.
    /// </summary>
    public int numEnemies; //The number of enemies currently in the game (including human players)

    void Start()
    {
        // Ensures the first LoadNewLevel and UnloadCurrentLevelAsync see no loaded scene. The
        // shader keyword is global, so it affects every material whose shader checks it.
        currentScene = string.Empty;
        //Setup the gloabl tint.
        Shader.EnableKeyword("GLOBAL_TINT_ON");
    }

    // Update is called once per frame
    void Update()
    {
        // All three conditions must hold at once; while a graph update is still queued, the flag
        // stays set and the check repeats next frame.
        if (GameManager.Instance.gameState == GameManager.GameState.Playing
            && recreatePathsNextOpportunity
            && !pathfinder.IsAnyGraphUpdateQueued)
        {
            RecreatePaths();
            recreatePathsNextOpportunity = false;
        }

        // After each attempt, the stored time is pushed up to half a delay into the future, so the
        // next attempt comes 1.0 to 1.5 delays later. With a delay of 8, that is between 8 and 12
        // seconds.
        if (GameManager.Instance.gameState == GameManager.GameState.Playing 
            && SettingsManager.Instance.MatchSettings.availablePowerups != PowerupType.None
            && TimeKeeper.Instance.TimeSince(timeOfLastPowerupSpawnAttempt) > powerupSpawnDelay)
        {
            AttemptToSpawnPowerup();
            timeOfLastPowerupSpawnAttempt = GetRandomisedTimeOfLastPowerupSpawnAttempt();
        }

        //Level boundary code
        if (GameManager.Instance.gameState == GameManager.GameState.Playing && isLevelBoundaryShrinking)
        {
            // Each frame advances the timer, maps timer / duration through the curve, and
            // interpolates size from start to target. For example, at 3 s of a 6 s shrink, the
            // factor is shrinkCurve(0.5).
            if (levelBoundaryShrinkTimer < levelBoundaryShrinkDuration)
            {
                //Shrink boundary                
                levelBoundaryShrinkTimer += Time.deltaTime;
                // The curve is sampled in the 0 to 1 range only while the timer is below the
                // duration, and the else branch handles the end.
                float lerpT = shrinkCurve.Evaluate(levelBoundaryShrinkTimer / levelBoundaryShrinkDuration);
                // Size interpolates in local units, and the position set below moves the center
                // from the start center to the clamped target.
                levelBoundary.size = Vector2.Lerp(levelBoundaryStartSize, levelBoundaryShrunkSize, lerpT);

                //Use corner positions to calculate center of resized box (Is there a better way??)
                levelBoundary.transform.position = GetBoxCenterFromCorners(Vector2.Lerp(levelBoundaryStartCorners[0], levelBoundaryShrunkCorners[0], lerpT), Vector2.Lerp(levelBoundaryStartCorners[2], levelBoundaryShrunkCorners[2], lerpT));

                // Scene-view outline of the target square, drawn each frame of the shrink.
                Debug.DrawLine(levelBoundaryShrunkCorners[0], levelBoundaryShrunkCorners[1], Color.red);
                Debug.DrawLine(levelBoundaryShrunkCorners[1], levelBoundaryShrunkCorners[2], Color.red);
                Debug.DrawLine(levelBoundaryShrunkCorners[2], levelBoundaryShrunkCorners[3], Color.red);
                Debug.DrawLine(levelBoundaryShrunkCorners[3], levelBoundaryShrunkCorners[0], Color.red);
            }
            else
            {
                //Finished shrinking to the target size
                levelBoundary.size = levelBoundaryShrunkSize;
                // The size snaps to the target, but the position keeps the last interpolated
                // value. Stopping also clears the marker particles.
                StopShrinkingLevelBoundary();
            }

            // The drawn line and glow follow the collider every frame of a shrink, including the
            // final frame.
            if (levelBoundaryLine != null)
            {
                levelBoundaryLine.SetLineCorners(GetBoxCorners(levelBoundary.transform.position, levelBoundary.transform.eulerAngles, levelBoundary.size));
                levelBoundaryLine.SetGlowSize(levelBoundary.transform.position, levelBoundary.size);
            }
        }
    }

    /// <summary>
    /// Returns the current time plus a random 0 to 0.5 share of the spawn delay.
    /// StartSpawningPowerups and Update use it to stagger attempts.
    /// </summary>
    float GetRandomisedTimeOfLastPowerupSpawnAttempt ()
    {
        return TimeKeeper.Instance.CurrentTime + powerupSpawnDelay * Random.Range(0f, 0.5f);
    }

    /// <summary>
    /// Returns null for any index outside the list, including negative ones.
    /// </summary>
    public LevelAsset GetLevelAssetByIndex(int index)
    {
        if (index >= 0 && index < levelAssets.Count)
        {
            return levelAssets[index];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Linear search by scene path. Returns -1 when no asset path equals currentScene.
    /// </summary>
    public int GetCurrentLevelIndex()
    {
        for (int i = 0; i < levelAssets.Count; i++)
        {
            if (currentScene == levelAssets[i].path)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Steps in order: filter levelAssets into a pool, shuffle it, move out at most one tutorial,
    /// draw Simple levels first, alternate base and DLC levels, pull forced-first entries to the
    /// front, then reset match counters and rebuild the powerup pool. A rematch skips the tutorial
    /// and the Simple-first rule and spawns powerups sooner.
    /// </summary>
    public void BuildMatchPlaylist(bool rematch = false)
    {
        // The playlist is rebuilt from scratch, so any entry added by InsertLevelNextInPlaylist is
        // dropped.
        matchPlaylist.Clear();        
        List<LevelAsset> matchableLevels = new List<LevelAsset>();        

        //If any level is flagged to be played alone in the playlist, only flagged levels are included
        bool includeSoloLevelsOnly = false;
        // A single soloInPlaylist asset anywhere in the list switches the whole build to solo-only
        // mode.
        for (int i = 0; i < levelAssets.Count; i++)
        {
            if (levelAssets[i].soloInPlaylist)
            {
                includeSoloLevelsOnly = true;
                break;
            }
        }        

        //Build a list of levels that can be played in this match
        for (int i = 0; i < levelAssets.Count; i++)
        {
            // Each filter below skips the candidate with continue, so a level is added only if it
            // passes every check.
            LevelAsset candidateLevel = levelAssets[i];

            //Special case: switch version of game can't handle playing too many bot games
            if (SettingsManager.Instance.currentPlatform == SettingsManager.Platform.Switch
                && SettingsManager.Instance.UseCustomMaps == false
                && switchIncompatibleLevels.Contains(candidateLevel)
                && SettingsManager.Instance.numBots > 0)
            {
                //Switch copy of game uses too much memory on these levels, so they're disabled when playing a bot match
                continue;
            }

            // In solo mode every unflagged level is dropped here, before the player-count check.
            if (includeSoloLevelsOnly && !candidateLevel.soloInPlaylist)
            {
                continue;
            }

            // With custom maps on, minPlayers and maxPlayers are ignored. For example, a level
            // with a 2 to 4 player range is skipped in a 5-player match only when custom maps are
            // off.
            if (SettingsManager.Instance.UseCustomMaps == false)
            {
                //Disallow levels that are too big to play comfortably in this match
                if (candidateLevel.minPlayers > GameManager.Instance.players.Count || candidateLevel.maxPlayers < GameManager.Instance.players.Count)
                {
                    continue;
                }
            }

            //Add the level to the playlist if it is both supported in this match format and available to play
            if (includeSoloLevelsOnly && candidateLevel.soloInPlaylist && candidateLevel.supportedMatchTypes.Contains(SettingsManager.Instance.matchType))
            {
                // Solo-flagged levels need only a supported match type; they skip the DLC unlock
                // and maps-preset checks that the next branch applies.
                matchableLevels.Add(candidateLevel);
            }
            else if (candidateLevel.supportedMatchTypes.Contains(SettingsManager.Instance.matchType) && GameManager.Instance.IsDLCUnlocked(candidateLevel.requiredDLC) && IsLevelEnabledInMatchSettings(candidateLevel))
            {
                // Outside solo mode a level needs the match type, unlocked DLC and an enabled
                // entry in the current maps preset.
                matchableLevels.Add(candidateLevel);
            }
        }        

        //The playlist is randomised
        Chance.Shuffle(matchableLevels);

        //At most one tutorial level will appear in each playlist
        int baseLevelsInARow = 0;
        // Run counters passed by ref to FilterLevelsAndAddLevelToPlaylist. A placed tutorial
        // counts toward the base run.
        int dlcLevelsInARow = 0;
        // After 2 levels of one kind, the next pick tries the other kind.
        int maxLevelsInMatchPriorToLevelingOut = 2;
        int simpleLevelsDrawn = 0;
        // This caps how many Simple-complexity levels are drawn before the pool
        // opens to all levels. It is 0 for rematches, multi-life matches, trailer mode and debug
        // mode.
        int maxSimpleLevelsFirst = rematch
            || SettingsManager.Instance.PlayersHaveLives
            || SettingsManager.Instance.trailerMode
            || SettingsManager.Instance.debugMode
            ? 0 : 3;
        // Tutorial levels are taken out before the main draw, so the one kept lands at playlist
        // index 0 ahead of all other levels.
        int tutorialLevelsPlaced = 0;
        // Walking backwards lets RemoveAt run without skipping the entry that shifts into index i.
        for (int i = matchableLevels.Count - 1; i >= 0; i--)
        {
            LevelAsset candidateLevel = matchableLevels[i];
            // Every tutorial leaves the pool. Only the first one is added, and only when this is
            // not a rematch, includeTutorial is set and the match is not HideAndSeek.
            if (candidateLevel.complexity == LevelAsset.Complexity.Tutorial)
            {
                if (!rematch && tutorialLevelsPlaced == 0 && SettingsManager.Instance.MatchSettings.includeTutorial && SettingsManager.Instance.matchType != SettingsManager.MatchType.HideAndSeek)
                {
                    matchPlaylist.Add(candidateLevel);
                    baseLevelsInARow++;
                    tutorialLevelsPlaced++;
                }
                matchableLevels.RemoveAt(i);
            }
        }

        // Each pass removes exactly one level from matchableLevels through AddLevelToPlaylist, so
        // the loop ends once the pool is empty.
        while (matchableLevels.Count > 0)
        {
            //When an item is added to the match playlist, the method will try to select a level that avoids more than maxLevelsInMatchPriorToLevelingOut base or DLC levels in a row
            List<LevelAsset> simpleLevels = matchableLevels.Where(level => level.complexity == LevelAsset.Complexity.Simple).ToList();
            // For example, with maxSimpleLevelsFirst 3 and two Simple levels in the pool, the
            // first two picks are those Simple levels. After that the list is empty and picks come
            // from the whole pool.
            if (simpleLevelsDrawn < maxSimpleLevelsFirst && simpleLevels.Count > 0)
            {
                // The Simple subset is the candidate list, but the chosen level is removed from
                // the full pool passed as master.
                FilterLevelsAndAddLevelToPlaylist(matchableLevels, simpleLevels, ref baseLevelsInARow, ref dlcLevelsInARow, maxLevelsInMatchPriorToLevelingOut);
                simpleLevelsDrawn++;
            }
            else
            {
                // Pool and candidates are the same list here, so the pick comes from all remaining
                // levels.
                FilterLevelsAndAddLevelToPlaylist(matchableLevels, matchableLevels, ref baseLevelsInARow, ref dlcLevelsInARow, maxLevelsInMatchPriorToLevelingOut);
            }
        }

        //Levels flagged to appear first should be higher up in the playlist; going forward, a move
        //never shifts an entry that is still to be checked
        for (int i = 0; i < matchPlaylist.Count; i++)
        {
            // With forced entries at indices 2 and 5, the first move puts entry 2 at the front.
            // The second then puts entry 5 ahead of it, so later forced entries end up first, and
            // a tutorial at index 0 is pushed back.
            if (matchPlaylist[i].forceFirstInPlaylist)
            { 
                MoveItemInPlaylist(ref matchPlaylist, i, 0);
            }
        }

        // The first LoadNewLevel then reads entry 0.
        matchIndex = 0; //Start the match at the beginning of the playlist
        powerupsCollectedSoFar = 0; //Restart counting how many powerups have been collected this match
        // In normal matches the threshold is (matchIndex - this value) times a factor, so with 4
        // the first levels get a threshold of zero or below and spawn nothing.
        if (rematch)
        {
            lastMatchIndexBeforePowerupsSpawn = 1; //Powerups spawn earlier when rematching in the off chance a match issues a rematch very early on
        }
        else
        {
            lastMatchIndexBeforePowerupsSpawn = 4; //Delay the first powerup spawn few levels into the match
        }
        // BuildPossiblePowerups must run here because InitNewLevel reads removedPowerups, which
        // this call creates.
        BuildPossiblePowerups();

        Debug.Log(string.Format("BuildMatchPlaylist for {0} mode", SettingsManager.Instance.matchType));
    }

    /// <summary>
    /// Picks the first level of a filtered candidate list, which is random because the pool was
    /// shuffled. Once a run reaches the maximum it tries the other kind and resets the run. For
    /// example, with max 2, base then base gives base = 2, so a DLC level is tried next and the
    /// runs become 0 and 1.
    /// </summary>
    void FilterLevelsAndAddLevelToPlaylist (List<LevelAsset> masterListOfLevels, List<LevelAsset> candidateLevels, ref int baseInARow, ref int dlcInARow, int maximumLevelsInARow)
    {
        //Try to avoid a regular or DLC level appearing more than maximumLevelsInARow times in a row in the playlist
        if (baseInARow >= maximumLevelsInARow)
        {
            //Too many base levels in a row, so try to select a DLC one this time
            List<LevelAsset> dlcLevels = candidateLevels.Where(level => level.requiredDLC != DownloadableContentID.None).ToList();
            // If no DLC level is available, a regular level is added and the counters are not
            // changed. The base run stays at the maximum, so the next call tries DLC again.
            if (dlcLevels.Count > 0)
            {
                AddLevelToPlaylist(masterListOfLevels, dlcLevels);

                //Reset amounts of both types in a row
                baseInARow = 0;
                // A forced switch counts the new pick as a run of 1.
                dlcInARow = 1;
            }
            else
            {
                //There are no DLC maps available for use at this time, so just add a regular map
                AddLevelToPlaylist(masterListOfLevels, candidateLevels);
            }
        }
        else if (dlcInARow >= maximumLevelsInARow)
        {
            //Too many DLC levels in a row, so try to select a regular one this time
            List<LevelAsset> regularLevels = candidateLevels.Where(level => level.requiredDLC == DownloadableContentID.None).ToList();
            if (regularLevels.Count > 0)
            {
                AddLevelToPlaylist(masterListOfLevels, regularLevels);

                //Reset amounts of both types in a row
                baseInARow = 1;
                dlcInARow = 0;
            }
            else
            {
                //There are no regular maps available for use at this time, so just add a DLC map
                AddLevelToPlaylist(masterListOfLevels, candidateLevels);
            }
        }
        else
        {
            //Just add any appropriate level immediately
            if (candidateLevels[0].requiredDLC == DownloadableContentID.None)
            {
                // The other counter is not reset here, so a run counts levels of one kind since
                // its last forced reset rather than strictly adjacent ones.
                baseInARow++;
            }
            else
            {
                dlcInARow++;
            }
            // Counters are updated from candidateLevels[0], which is the same level
            // AddLevelToPlaylist takes.
            AddLevelToPlaylist(masterListOfLevels, candidateLevels);
        }
    }

    /// <summary>
    /// Takes index 0 of the candidates and removes that level from the master pool. When both
    /// arguments are the same list, the level is removed from both.
    /// </summary>
    void AddLevelToPlaylist (List<LevelAsset> masterListOfLevels, List<LevelAsset> candidateLevels)
    {
        //Add the level to the playlist
        LevelAsset level = candidateLevels[0];
        matchPlaylist.Add(level);

        //Remove it from the pool of levels that the playlist uses from
        masterListOfLevels.Remove(level);
    }

    /// <summary>
    /// Tutorial levels bypass the maps preset and always count as enabled.
    /// </summary>
    public bool IsLevelEnabledInMatchSettings(LevelAsset levelAsset)
    {
        if (levelAsset.complexity == LevelAsset.Complexity.Tutorial)
        {
            //Special case: Tutorial levels are always allowed to appear
            return true;
        }
        else
        {
            return IsLevelEnabledInMatchSettingsInternal(levelAsset);
        }
    }

    /// <summary>
    /// Returns false for any preset not handled here.
    /// </summary>
    bool IsLevelEnabledInMatchSettingsInternal(LevelAsset levelAsset)
    {
        // IndexOf returns -1 for an asset outside levelAssets. The Custom case checks that index
        // against the disabled list.
        int levelIndex = levelAssets.IndexOf(levelAsset);
        // Only AllMaps enables every level. The other presets match a single DLC id or the
        // disabled-index list.
        switch (SettingsManager.Instance.CurrentMapsPreset)
        {
            case MapsPreset.AllMaps:
                return true;
            // Custom stores disabled levels as indices into levelAssets per match type, so
            // reordering levelAssets changes which level each index refers to.
            case MapsPreset.Custom:
                if (!SettingsManager.Instance.GetDisabledLevelsForCurrentMatchType().Contains(levelIndex))
                {
                    return true;
                }
                break;
            case MapsPreset.OriginalOnly:
                if (levelAsset.requiredDLC == DownloadableContentID.None)
                {
                    return true;
                }
                break;
            case MapsPreset.DLCTwoOnly:
                if (levelAsset.requiredDLC == DownloadableContentID.JustDessertsPack)
                {
                    return true;
                }
                break;
            case MapsPreset.DLCThreeOnly:
                if (levelAsset.requiredDLC == DownloadableContentID.StreetFoodPack)
                {
                    return true;
                }
                break;
        }

        return false;
    }

    /// <summary>
    /// Fisher–Yates shuffle: each position i swaps with a random index in [i, Count), because
    /// Unity's integer Random.Range excludes its maximum.
    /// </summary>
    void ShufflePlaylist(ref List<LevelAsset> playlist)
    {
        for (int i = 0; i < playlist.Count; i++)
        {
            LevelAsset temp = playlist[i];
            int randIndex = Random.Range(i, playlist.Count);
            playlist[i] = playlist[randIndex];
            playlist[randIndex] = temp;
        }
    }

    /// <summary>
    /// Removes the entry, then inserts it again. For example, moving index 1 to 4 in [a,b,c,d,e]
    /// gives [a,c,d,b,e].
    /// </summary>
    void MoveItemInPlaylist(ref List<LevelAsset> list, int oldIndex, int newIndex)
    {
        LevelAsset tmp = list[oldIndex];
        list.RemoveAt(oldIndex);
        // Removing the item shifts later indices down by one, so the target index is adjusted to
        // match.
        if (newIndex > oldIndex)
            newIndex--;
        list.Insert(newIndex, tmp);
    }

    /// <summary>
    /// Inserting at matchIndex makes the item the next level LoadNewLevel reads.
    /// </summary>
    public void InsertLevelNextInPlaylist (LevelAsset item)
    {
        matchPlaylist.Insert(matchIndex, item);
    }

    /// <summary>
    /// Runs the unload as a coroutine on this manager and returns immediately.
    /// </summary>
    public void UnloadCurrentLevel()
    {
        StartCoroutine(UnloadCurrentLevelAsync());
    }

    /// <summary>
    /// Stops the spawner coroutine first. With no scene loaded it ends right away; otherwise it
    /// waits for the unload plus one extra frame before clearing currentScene.
    /// </summary>
    IEnumerator UnloadCurrentLevelAsync()
    {
        if (powerupSpawner != null)
        {
            StopCoroutine(powerupSpawner);
        }

        if (string.IsNullOrEmpty(currentScene))
        {
            yield break;
        }

        // currentScene is cleared only after this completes, so a load that runs during the unload
        // still sees the old path.
        yield return SceneManager.UnloadSceneAsync(currentScene);
        yield return null;
        currentScene = string.Empty;
    }

    /// <summary>
    /// Coroutine: unload the previous scene, bail out on abort, a single match winner or an empty
    /// playlist, pick and advance the playlist entry, then load the scene additively and find its
    /// Level.
    /// </summary>
    public IEnumerator LoadNewLevel()
    {
        // Callers can poll this flag to know when the new level object is ready.
        nextLevelLoaded = false;

        //Unload any other level scene
        if (!string.IsNullOrEmpty(currentScene))
        {
            // Waits for the full unload so the old Level is gone before FindObjectOfType runs
            // below.
            yield return StartCoroutine(UnloadCurrentLevelAsync());
        }

        if (GameManager.Instance.abortLoading)
        {
            yield break;
        }

        // A single match winner means the match is over, so no new level loads.
        if (GameManager.Instance.matchWinners.Count == 1)
        {
            yield break;
        }

        // An empty playlist quits the match instead of loading anything.
        if (matchPlaylist.Count == 0)
        {
            Debug.LogWarning("LevelManager.Instance.matchPlaylist has nothing in it!");
            UIManager.Instance.QuitMatch();
            yield break;
        }
        
        // Advances matchIndex past levels flagged tricky to navigate when a bot will seek. The
        // loop is bounded by Count, so when every level is tricky it stops after a full cycle and
        // loads the entry where it started.
        if (SettingsManager.Instance.matchType == SettingsManager.MatchType.HideAndSeek && GameManager.Instance.IsNextSeekerABot())
        {
            for (int i = 0; i < matchPlaylist.Count; i++)
            {
                // Reading with modulo lets skipping run past the end of the playlist and wrap
                // around.
                if (matchPlaylist[matchIndex % matchPlaylist.Count].isTrickyToNavigate == false)
                {
                    break;
                }

                Debug.Log("A bot is the next seeker: skipping levels that are tricky for the AI to navigate");
                matchIndex++; //Skip the level and move on
            }
        }

        // For example, with 5 entries and matchIndex 7, entry 2 loads.
        currentScene = matchPlaylist[matchIndex % matchPlaylist.Count].path;

        // A tutorial entry is removed rather than stepped over, so it plays once per playlist and
        // the next entry moves into the same index.
        if (matchPlaylist[matchIndex % matchPlaylist.Count].complexity == LevelAsset.Complexity.Tutorial)
        {
            matchPlaylist.RemoveAt(matchIndex); //Don't step forwards through the playlist, in case the replacement level scene is also a tutorial level
        }
        else
        {
            matchIndex++;
        }        
        // Additive loading keeps this manager's scene loaded alongside the level.
        yield return SceneManager.LoadSceneAsync(currentScene, LoadSceneMode.Additive);
        yield return null;

        // Returns the first active Level in any loaded scene, so exactly one level scene should be
        // loaded at this point.
        level = FindObjectOfType<Level>();
        nextLevelLoaded = true;

        // If loading was aborted while the scene loaded, the scene is unloaded again.
        // nextLevelLoaded is already true at this point.
        if (GameManager.Instance.abortLoading)
        {
            Debug.Log("Abort current level load");
            yield return StartCoroutine(UnloadCurrentLevelAsync());
            yield break;
        }
    }

    /// <summary>
    /// Requires LoadNewLevel to have set `level`. It sets powerup pacing, spawns starting discs,
    /// fits the boundary to the level box, resets shrinking and loads the pathfinding graph.
    /// </summary>
    public IEnumerator InitNewLevel(int spawnPointOffset = 0)
    {
        // The level initialises its own objects first, using the spawn-point offset.
        level.Init(spawnPointOffset);

        //Set the time between powerup spawns
        powerupSpawnDelay = 8f / (Mathf.Clamp(SettingsManager.Instance.numPlayers + SettingsManager.Instance.numBots, 0, 5) * 0.5f);
        // Base delay is 8 / (players clamped to 0..5 × 0.5). With 4 players that is 4 s; Golden
        // Disc makes it 16 s, and lives mode 11 s.
        if (SettingsManager.Instance.matchType == SettingsManager.MatchType.GoldenDisc)
        {
            //Golden Disc: Fewer, more powerful powerups throughout the game
            powerupSpawnDelay *= 4f;
        }
        else if (SettingsManager.Instance.PlayersHaveLives)
        {
            //Living with Disaster: spawn powerups even slower
            powerupSpawnDelay += 7f;
        }

        //Reset powerup spawning
        powerupsSpawnedThisRound = 0;
        powerupSpawnAttemptsThisRound = 0;
        timeOfLastPowerupSpawnAttempt = float.MaxValue; // Prevents powerups from being spawned before all players are in position in the level

        // matchIndex was already advanced by LoadNewLevel. For example, in a normal match on the
        // sixth level (matchIndex 6) with lastMatchIndexBeforePowerupsSpawn 4 and 3 players, the
        // threshold is 2 × 0.35 × 3 = 2.1.
        if (SettingsManager.Instance.matchType == SettingsManager.MatchType.GoldenDisc)
        {
            //Spawn very gradually, as number of powerups in this mode increases the amount of useful powerups for a very large golden disc menace
            powerupsCollectedThreshold = 4f * Mathf.Clamp(SettingsManager.Instance.numPlayers + SettingsManager.Instance.numBots, 0, 5);
        }
        else if (SettingsManager.Instance.PlayersHaveLives)
        {
            //Powerups in living with disaster should trend to being 35% of the match compared to regular matches where they are 25%
            powerupsCollectedThreshold = matchIndex * 0.35f * Mathf.Clamp(SettingsManager.Instance.numPlayers + SettingsManager.Instance.numBots, 0, 5);
        }
        else
        {
            //How many powerups to spawn this level
            powerupsCollectedThreshold = (matchIndex - lastMatchIndexBeforePowerupsSpawn) * 0.35f * Mathf.Clamp(SettingsManager.Instance.numPlayers + SettingsManager.Instance.numBots, 0, 4);
        }

        //Larger playlists get proportionally longer to generate powerups
        powerupsCollectedThreshold *= Mathf.Clamp((possiblePowerups.Count + removedPowerups.Count) / 10f, 0.38f, 1f); //Limited powerup palette

        //Modifier: Spawn frequency
        if (SettingsManager.Instance.MatchSettings.powerupSpawnFrequency == PowerupSpawnFrequency.Slow)
        {
            // Slow and Fast scale both how many powerups a level gives and how often attempts
            // happen.
            powerupsCollectedThreshold *= 0.8f;
            powerupSpawnDelay *= 1.5f;
        }
        else if (SettingsManager.Instance.MatchSettings.powerupSpawnFrequency == PowerupSpawnFrequency.Fast)
        {
            powerupsCollectedThreshold *= 1.33f;
            powerupSpawnDelay *= 0.75f;
            // Set after the threshold is computed, so the earlier start takes effect from the next
            // level.
            lastMatchIndexBeforePowerupsSpawn = 1;
        }

        //Powerups spawn 2x more frequently in Living with disaster
        if (SettingsManager.Instance.PlayersHaveLives)
        {
            // Applied after all other factors, including the palette factor and the frequency
            // modifier.
            powerupsCollectedThreshold *= 2f;
        }

        Debug.Log("Load new level: " + matchIndex.ToString());
        Debug.Log(string.Format("powerupsCollectedThreshold: {0}, powerupSpawnDelay: {1}", powerupsCollectedThreshold, powerupSpawnDelay));

        // One neutral disc spawns per player, at the first min(spawn points, players) disc spawn
        // points. For example, 3 points and 4 players gives 3 discs at points 0 to 2.
        if (level.discSpawnPoints.Count > 0)
        {
            int amount;

            if (level.discSpawnPoints.Count <= GameManager.Instance.players.Count)
            {
                amount = level.discSpawnPoints.Count;
            }
            else
            {
                amount = GameManager.Instance.players.Count;
            }

            for (int i = 0; i < amount; i++)
            {
                Disc tmpDisc = GameManager.Instance.discPrefab.Spawn(level.discSpawnPoints[i].position, Quaternion.identity);
                tmpDisc.throwDirection = Vector2.zero;
                tmpDisc.aimPower = 0f;
                tmpDisc.Init(true, false);
                GameManager.Instance.activeDiscs.Add(tmpDisc);
            }
        }

        // Clears any rebuild flag left over from the previous level.
        recreatePathsNextOpportunity = false;

        //Level boundary box
        levelBoundary.size = level.box.size;
        // Start size and target square are reset so a shrink from the last level does not carry
        // over.
        levelBoundaryStartSize = levelBoundary.size;
        levelBoundaryShrunkSize = new Vector2(levelBoundaryShrunkWidth, levelBoundaryShrunkWidth);
        levelBoundary.transform.position = level.box.transform.position;
        levelBoundary.transform.rotation = level.box.transform.rotation;
        levelBoundary.offset = level.box.offset;
        levelBoundaryOwner = null;

        //Level boundary line
        if (levelBoundaryLine != null)
        {
            levelBoundaryLine.HideGlow();            
            // The line is hidden when players may leave bounds or the level hides them; otherwise
            // it outlines the initial box.
            if (level.allowPlayersOutOfBounds || level.hideBounds)
            {
                levelBoundaryLine.gameObject.SetActive(false);
            }
            else
            {
                levelBoundaryLine.gameObject.SetActive(true);
                levelBoundaryLine.SetLineCorners(GetBoxCorners(levelBoundary.transform.position, levelBoundary.transform.eulerAngles, levelBoundary.size));
                levelBoundaryLine.SetGlowSize(levelBoundary.transform.position, levelBoundary.size);
            }
        }

        //Shrinking bounds
        StopShrinkingLevelBoundary();

        // Runs after the boundary is sized, because SetOutOfBoundsTags reads levelBoundary.size.
        LoadPathfindingGraph();
        level.RescanRandomizedMovingObstacles();

        yield break;
    }

    /// <summary>
    /// Without a serialized graph it still tags out-of-bounds areas on the current graph. With one,
    /// it deserializes the graph, tags it and links teleportals. Hide and Seek with bots also
    /// rescans afterwards.
    /// </summary>
    public void LoadPathfindingGraph()
    {
        // Tagging uses level and levelBoundary, so both must be set up first.
        if (level.pathfindingGraph == null)
        {
            SetOutOfBoundsTags();
        }
        else
        {
            //Load the pathfinder data
            AstarPath.active.data.DeserializeGraphs(level.pathfindingGraph.bytes);
            SetOutOfBoundsTags();

            //Connect teleportals
            if (level != null && level.allTeleportals.Length > 0)
            {
                ConnectTeleportalPaths();
            }            
        }

        // The rescan also reconnects teleportals when the level has any.
        if (SettingsManager.Instance.matchType == SettingsManager.MatchType.HideAndSeek
            && SettingsManager.Instance.numBots > 0)
        {
            //Hide and Seek matches may relocate the Lumberjack, so the pathfinding graph is rescanned here to ensure that the AIs can still access that part of the map after spawning
            RescanPathfindingGraph();
        }
    }

    /// <summary>
    /// Scans only graph 0 and returns early when no graphs exist. Teleportal links are re-added
    /// after the scan so they exist on the rescanned graph.
    /// </summary>
    public void RescanPathfindingGraph()
    {
        if (pathfinder.graphs.Length == 0)
        {
            return;
        }

        pathfinder.Scan(pathfinder.graphs[0]);
        if (level != null && level.allTeleportals.Length > 0)
        {
            ConnectTeleportalPaths();
        }
    }

    /// <summary>
    /// Starts every moving floor in the loaded level; each floor handles its own motion.
    /// </summary>
    public void StartMovingObjects()
    {
        for (int i = 0; i < level.allMovingFloors.Length; i++)
        {
            level.allMovingFloors[i].StartMoving();
        }
    }

    /// <summary>
    /// For example, with a delay of 4 s the first attempt comes between 2.64 and 4.64 s after this
    /// call.
    /// </summary>
    public void StartSpawningPowerups()
    {
        // The first attempt of a round comes after a shortened wait, 0.66 to 1.16 delays from now.
        timeOfLastPowerupSpawnAttempt = GetRandomisedTimeOfLastPowerupSpawnAttempt() - powerupSpawnDelay * 0.34f;
    }

    /// <summary>
    /// Tests the current, possibly shrunken, boundary in its local space, so rotation and offset
    /// are accounted for. Points exactly on an edge count as out.
    /// </summary>
    public bool IsInBounds(Vector2 point)
    {
        if (level == null || levelBoundary == null)
        {
            //No information about bounds, so just return true
            return true;
        }

        // On levels that allow leaving bounds, every point counts as in bounds.
        if (level.allowPlayersOutOfBounds)
        {
            return true;
        }

        //Convert the point from world space to localspace
        point = levelBoundary.transform.InverseTransformPoint(point) - (Vector3)levelBoundary.offset;

        // Half extents are in the collider's local units, the same space InverseTransformPoint
        // produced.
        float halfWidth = levelBoundary.size.x * 0.5f;
        float halfHeight = levelBoundary.size.y * 0.5f;

        if (point.x < halfWidth && point.x > -halfWidth && point.y < halfHeight && point.y > -halfHeight)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Returns true only if the box and boundary are separated along one of four axes: the
    /// boundary's own two axes, then the world axes of the box. When bounds information is missing
    /// or leaving bounds is allowed, it returns false.
    /// </summary>
    public bool IsBoundsFullyOutOfBounds(Bounds bounds)
    {
        if (level == null || levelBoundary == null)
        {
            return false;
        }

        if (level.allowPlayersOutOfBounds)
        {
            return false;
        }

        // Only x and y of the Bounds are used, so depth is ignored.
        Vector3 min = bounds.min;
        Vector3 max = bounds.max;

        float halfWidth = levelBoundary.size.x * 0.5f;
        float halfHeight = levelBoundary.size.y * 0.5f;

        //Convert mesh vertices to points in level boundary local space
        Vector2 topLeftPoint = LevelBoundaryLocalPoint(min);
        // The four box corners are mapped into boundary space. If all four lie past the same
        // boundary edge, the box is outside.
        Vector2 topRightPoint = LevelBoundaryLocalPoint(new Vector2(max.x, min.y));
        Vector2 bottomRightPoint = LevelBoundaryLocalPoint(max);
        Vector2 bottomLeftPoint = LevelBoundaryLocalPoint(new Vector2(min.x, max.y));

        //Check for out-of-bounds on each edge
        if (topLeftPoint.x > halfWidth && topRightPoint.x > halfWidth && bottomRightPoint.x > halfWidth && bottomLeftPoint.x > halfWidth)
        {
            return true;
        }
        if (topLeftPoint.x < -halfWidth && topRightPoint.x < -halfWidth && bottomRightPoint.x < -halfWidth && bottomLeftPoint.x < -halfWidth)
        {
            return true;
        }
        if (topLeftPoint.y > halfHeight && topRightPoint.y > halfHeight && bottomRightPoint.y > halfHeight && bottomLeftPoint.y > halfHeight)
        {
            return true;
        }
        if (topLeftPoint.y < -halfHeight && topRightPoint.y < -halfHeight && bottomRightPoint.y < -halfHeight && bottomLeftPoint.y < -halfHeight)
        {
            return true;
        }

        //Convert level boundary vertices to world space points
        Vector2 topLeftWorld = LevelBoundaryWorldPoint(new Vector2(-halfWidth, -halfHeight));
        // The second pass maps the boundary's corners to world space and tests them against the
        // box's min and max, which catches separation that the rotated first pass misses.
        Vector2 topRightWorld = LevelBoundaryWorldPoint(new Vector2(halfWidth, -halfHeight));
        Vector2 bottomRightWorld = LevelBoundaryWorldPoint(new Vector2(halfWidth, halfHeight));
        Vector2 bottomLeftWorld = LevelBoundaryWorldPoint(new Vector2(-halfWidth, halfHeight));

        //Check for out-of-bounds on each edge
        if (topLeftWorld.x < min.x && topRightWorld.x < min.x && bottomRightWorld.x < min.x && bottomLeftWorld.x < min.x)
        {
            return true;
        }
        if (topLeftWorld.x > max.x && topRightWorld.x > max.x && bottomRightWorld.x > max.x && bottomLeftWorld.x > max.x)
        {
            return true;
        }
        if (topLeftWorld.y < min.y && topRightWorld.y < min.y && bottomRightWorld.y < min.y && bottomLeftWorld.y < min.y)
        {
            return true;
        }
        if (topLeftWorld.y > max.y && topRightWorld.y > max.y && bottomRightWorld.y > max.y && bottomLeftWorld.y > max.y)
        {
            return true;
        }

        // No separating axis was found, so the box at least partly overlaps the boundary.
        return false;
    }

    /// <summary>
    /// Inverse of LevelBoundaryWorldPoint: it undoes the transform, then subtracts the collider
    /// offset.
    /// </summary>
    Vector2 LevelBoundaryLocalPoint (Vector2 worldPoint)
    {
        return levelBoundary.transform.InverseTransformPoint(worldPoint) - (Vector3)levelBoundary.offset;
    }

    /// <summary>
    /// Adds the collider offset, then applies the boundary transform.
    /// </summary>
    Vector2 LevelBoundaryWorldPoint (Vector2 localPoint)
    {
        return levelBoundary.transform.TransformPoint(localPoint + levelBoundary.offset);
    }

    /// <summary>
    /// Same test as IsInBounds, but against level.box, which keeps the level's original extent
    /// during a shrink.
    /// </summary>
    public bool IsInInitialBounds(Vector2 point)
    {
        if (level == null || level.box == null)
        {
            //No information about bounds, so just return true
            return true;
        }

        if (level.allowPlayersOutOfBounds)
        {
            return true;
        }

        //Convert the point from world space to localspace
        point = level.box.transform.InverseTransformPoint(point) - (Vector3)level.box.offset;

        float halfWidth = level.box.size.x * 0.5f;
        float halfHeight = level.box.size.y * 0.5f;

        if (point.x < halfWidth && point.x > -halfWidth && point.y < halfHeight && point.y > -halfHeight)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// True for points outside the boundary or within 4 units of any edge. It does not check
    /// allowPlayersOutOfBounds.
    /// </summary>
    public bool IsCloseToBoundaryEdge(Vector2 point)
    {
        if (levelBoundary == null)
        {
            return false;
        }

        //Convert the point from world space to localspace
        point = levelBoundary.transform.InverseTransformPoint(point) - (Vector3)levelBoundary.offset;

        // For example, with a width of 40, the inner limit is 20 - 4 = 16, so a local x of 17
        // returns true.
        float edgePadding = 4f;
        float halfWidth = levelBoundary.size.x * 0.5f - edgePadding;
        float halfHeight = levelBoundary.size.y * 0.5f - edgePadding;

        // Because of the padding, this test is the inverse of an inset box check.
        if (point.x > halfWidth || point.x < -halfWidth || point.y > halfHeight || point.y < -halfHeight)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Rotates the point about the world origin into boundary orientation and clamps it to
    /// level.box's half size minus padding. It then rotates back, so the clamp rectangle is
    /// centered on the world origin.
    /// </summary>
    public Vector3 ClampPositionInBounds(Vector3 pos, Vector2 padding)
    {
        //Temporarily rotate the position so it matches the levelBoundary orientation
        pos = VectorExt.RotatePointAroundPivot(pos, Vector3.zero, -levelBoundary.transform.eulerAngles);

        //Clamp the position so it is inside the orientation of the level boundary
        pos.x = Mathf.Min(pos.x, level.box.size.x * 0.5f - padding.x);
        // For example, with a box width of 40 and padding 5, x is held between -15 and 15.
        pos.x = Mathf.Max(pos.x, -level.box.size.x * 0.5f + padding.x);
        pos.y = Mathf.Min(pos.y, level.box.size.y * 0.5f - padding.y);
        pos.y = Mathf.Max(pos.y, -level.box.size.y * 0.5f + padding.y);
        
        //Return the position to its rotation in worldspace
        pos = VectorExt.RotatePointAroundPivot(pos, Vector3.zero, levelBoundary.transform.eulerAngles);

        return pos;
    }

    /// <summary>
    /// Only cloud levels have cliffs; there a point is off the cliff when no Water-layer collider
    /// lies under it.
    /// </summary>
    public bool IsPositionOffCliff(Vector2 pos)
    {
        // The Water layer mask is built from the layer name on each call.
        if (level != null && level.isCloudLevel && !Physics2D.OverlapPoint(pos, 1 << LayerMask.NameToLayer("Water")))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Starts a shrink from the boundary's current size toward a 10 by 10 square around the clamped
    /// target. For example, a 35-wide boundary shrinks over 5 s. It reveals a hidden boundary for
    /// the rest of the level, and optionally shows a marker and plays an alert.
    /// </summary>
    public void StartShrinkingLevelBoundary(Vector3 targetPos, bool showMarker = false, Player boundaryOwner = null)
    {
        levelBoundaryShrinkTimer = 0f;
        isLevelBoundaryShrinking = true;

        //Store start bounds size and corner points for duration of shrink to use with rotation calculations
        levelBoundaryStartSize = levelBoundary.size;
        // Recomputed from the current width, so a shrink started from an already reduced boundary
        // takes less time.
        levelBoundaryShrinkDuration = (levelBoundary.size.x / levelBoundaryShrinkSpeed);
        levelBoundaryStartCorners = GetBoxCorners(levelBoundary.transform.position, levelBoundary.transform.eulerAngles, levelBoundary.size);

        if (levelBoundaryLine != null)
        {
            // A hidden or open boundary is made visible and enforced, because
            // allowPlayersOutOfBounds stays false until the level reloads.
            if (level.allowPlayersOutOfBounds || level.hideBounds)
            {
                levelBoundaryLine.gameObject.SetActive(true);
                level.allowPlayersOutOfBounds = false;

                levelBoundaryLine.SetLineCorners(GetBoxCorners(levelBoundary.transform.position, levelBoundary.transform.eulerAngles, levelBoundary.size));
                levelBoundaryLine.SetGlowSize(levelBoundary.transform.position, levelBoundary.size);
            }
        }
        if (levelBoundaryLine != null)
            levelBoundaryLine.Flash();
        // Padding of half the target size keeps the whole 10 by 10 square inside level.box's clamp
        // rectangle.
        targetPos = ClampPositionInBounds(targetPos, levelBoundaryShrunkSize / 2f);
        // Target corners share the boundary's rotation, so the center interpolation in Update
        // stays on the diagonal.
        levelBoundaryShrunkCorners = GetBoxCorners(targetPos, levelBoundary.transform.eulerAngles, levelBoundaryShrunkSize);

        if (showMarker)
        {
            // Marker depth uses the line's z offset when a line exists.
            shrinkingBoundsMarker.transform.position = targetPos + (levelBoundaryLine != null ? levelBoundaryLine.zOffset : Vector3.zero);
            shrinkingBoundsMarker.transform.rotation = levelBoundary.transform.rotation;
            shrinkingBoundsMarker.Play();
        }

        levelBoundaryOwner = boundaryOwner;

        //Make a sound to alert all players a shrinking boundary has been put in place
        AudioManager.Instance.PlayOneShotAt("event:/powerups/battle_royale", targetPos);
    }

    /// <summary>
    /// Ends the animation and clears marker particles immediately. The collider keeps whatever size
    /// it had reached.
    /// </summary>
    public void StopShrinkingLevelBoundary()
    {
        isLevelBoundaryShrinking = false;
        shrinkingBoundsMarker.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
    }

    /// <summary>
    /// Corners come back in this order: (-x,-y), (-x,+y), (+x,+y), (+x,-y) from the center, each
    /// rotated about the center. For example, center (0,0) with size (4,2) and no rotation gives
    /// (-2,-1), (-2,1), (2,1), (2,-1).
    /// </summary>
    Vector2[] GetBoxCorners(Vector2 worldPos, Vector3 eulerAngles, Vector2 size)
    {
        Vector2[] corners = new Vector2[4];

        // Halved once so each corner sits half a size from the center.
        size *= 0.5f;

        corners[0] = worldPos + new Vector2(-size.x, -size.y);
        corners[1] = worldPos + new Vector2(-size.x, size.y);
        corners[2] = worldPos + new Vector2(size.x, size.y);
        corners[3] = worldPos + new Vector2(size.x, -size.y);

        // The rotation pivot is the box center, so the box turns in place.
        for (int i = 0; i < corners.Length; i++)
        {
            corners[i] = VectorExt.RotatePointAroundPivot(corners[i], worldPos, eulerAngles);
        }

        return corners;
    }

    /// <summary>
    /// The midpoint of two opposite corners is the box center at any rotation.
    /// </summary>
    Vector2 GetBoxCenterFromCorners(Vector2 minCorner, Vector2 maxCorner)
    {
        return Vector2.Lerp(minCorner, maxCorner, 0.5f);
    }

    /// <summary>
    /// Graph updates only happen when something uses pathfinding: bots, enemies or decoys.
    /// Otherwise the call does nothing.
    /// </summary>
    public void RescanGraphArea(Bounds bounds, bool forceAIsToRecreatePaths = true, bool reconnectTeleportals = true)
    {
        if (SettingsManager.Instance.numBots > 0 || numEnemies > 0 || GameManager.Instance.decoysInMatch)
        {
            // updatePhysics makes the update re-check colliders inside the bounds.
            GraphUpdateObject guo = new GraphUpdateObject(bounds);
            guo.updatePhysics = true;
            // GraphMask(1) has only bit 0 set, so only graph 0 is updated and moving-floor graphs
            // are left alone.
            guo.nnConstraint.graphMask = new GraphMask(1);
            pathfinder.UpdateGraphs(guo);

            if (forceAIsToRecreatePaths)
            {
                recreatePathsNextOpportunity = true;
            }

            if (reconnectTeleportals && level != null && level.allTeleportals.Length > 0)
            {
                ConnectTeleportalPaths();
            }
        }
    }

    /// <summary>
    /// Forces nodes in the bounds to unwalkable without a physics check. Unlike RescanGraphArea, it
    /// does not relink teleportals.
    /// </summary>
    public void MarkAreaUnwalkable(Bounds bounds, bool forceAIsToRecreatePaths = true)
    {
        if (SettingsManager.Instance.numBots > 0 || numEnemies > 0 || GameManager.Instance.decoysInMatch)
        {
            GraphUpdateObject guo = new GraphUpdateObject(bounds);
            // Walkability is written directly rather than recomputed from colliders.
            guo.modifyWalkability = true;
            guo.setWalkability = false;
            guo.nnConstraint.graphMask = new GraphMask(1);
            pathfinder.UpdateGraphs(guo);

            if (forceAIsToRecreatePaths)
            {
                recreatePathsNextOpportunity = true;
            }
        }
    }

    /// <summary>
    /// Marks nodes on the given graphs walkable without a physics check, and always flags path
    /// rebuilding.
    /// </summary>
    public void RescanLocalGraphArea(Bounds bounds, GraphMask graphMask)
    {
        if (SettingsManager.Instance.numBots > 0 || numEnemies > 0 || GameManager.Instance.decoysInMatch)
        {
            GraphUpdateObject guo = new GraphUpdateObject(bounds);
            // Applies to whatever graphs the caller's mask selects, which can include moving-floor
            // graphs.
            guo.setWalkability = true;
            guo.modifyWalkability = true;
            guo.nnConstraint.graphMask = graphMask;
            pathfinder.UpdateGraphs(guo);
            recreatePathsNextOpportunity = true;

            if (level != null && level.allTeleportals.Length > 0)
            {
                ConnectTeleportalPaths();
            }
        }
    }

    /// <summary>
    /// Sets the flag only when some agent uses pathfinding; Update then rebuilds paths once the
    /// graph is idle.
    /// </summary>
    public void RecreatePathsNextOpportunity()
    {
        if (SettingsManager.Instance.numBots > 0 || numEnemies > 0 || GameManager.Instance.decoysInMatch)
        {
            recreatePathsNextOpportunity = true;
        }
    }

    /// <summary>
    /// Players and decoys with an AI component rebuild their path only when it crosses nodes that
    /// are no longer walkable and no recalculation is already running.
    /// </summary>
    void RecreatePaths()
    {
        for (int i = 0; i < GameManager.Instance.players.Count; i++)
        {
            AI ai = GameManager.Instance.players[i].GetComponent<AI>();
            // Human players have no AI component, so GetComponent returns null and they are
            // skipped.
            if (ai != null && !ai.recalculatingPath)
            {
                if (!ai.IsPathOnWalkableNodes())
                {
                    ai.CreatePath();
                }
            }
        }

        // Decoys get the same check as bot players.
        for (int i = 0; i < GameManager.Instance.activeDecoys.Count; i++)
        {
            AI ai = GameManager.Instance.activeDecoys[i].GetComponent<AI>();
            if (ai != null && !ai.recalculatingPath)
            {
                if (!ai.IsPathOnWalkableNodes())
                {
                    ai.CreatePath();
                }
            }
        }
    }

    /// <summary>
    /// Tags a square frame of grid nodes around the level box with tag 1, on graph 0 only. Each
    /// strip is half the scaled width thick, so a 40 by 20 box at scale 1 produces a frame spanning
    /// x -40..40 and y -30..30.
    /// </summary>
    public void SetOutOfBoundsTags()
    {
        Vector3[][] outOfBoundsPositions = new Vector3[4][];

        // The frame is centered on the level transform's origin with z flattened, not on
        // level.box's own position or offset.
        Vector3 recenteredLevelBoxPosition = level.transform.TransformPoint(0, 0, 0);
        recenteredLevelBoxPosition.z = 0f;
        // Uses levelBoundary.size, so InitNewLevel must have copied level.box into the boundary
        // before this runs.
        Vector2 scaledBoxSize = new Vector2(levelBoundary.size.x * level.transform.localScale.x * 0.5f, levelBoundary.size.y * level.transform.localScale.y * 0.5f);

        // All four strips are built from these corners and extend by the scaled width in both
        // axes, which is why the frame reaches past the box ends.
        Vector3 topLeft = new Vector2(-scaledBoxSize.x, -scaledBoxSize.y);
        Vector3 topRight = new Vector2(-scaledBoxSize.x, scaledBoxSize.y);
        Vector3 bottomRight = new Vector2(scaledBoxSize.x, scaledBoxSize.y);
        Vector3 bottomLeft = new Vector2(scaledBoxSize.x, -scaledBoxSize.y);

        //top
        outOfBoundsPositions[0] = new Vector3[] 
        {
            topLeft + new Vector3(0f, -scaledBoxSize.x), 
            topLeft + new Vector3(-scaledBoxSize.x, -scaledBoxSize.x), 
            topRight + new Vector3(-scaledBoxSize.x, scaledBoxSize.x), 
            topRight + new Vector3(0f, scaledBoxSize.x)
        };

        //bottom
        outOfBoundsPositions[2] = new Vector3[]
        {
            bottomRight + new Vector3(0f, scaledBoxSize.x),
            bottomRight + new Vector3(scaledBoxSize.x, scaledBoxSize.x),
            bottomLeft + new Vector3(scaledBoxSize.x, -scaledBoxSize.x),
            bottomLeft + new Vector3(0f, -scaledBoxSize.x) 
        };

        //right
        outOfBoundsPositions[1] = new Vector3[]
        {
            topRight,
            outOfBoundsPositions[0][3],
            outOfBoundsPositions[2][0],
            bottomRight
        };

        //left
        outOfBoundsPositions[3] = new Vector3[]
        {
            bottomLeft,
            outOfBoundsPositions[2][3],
            outOfBoundsPositions[0][0],
            topLeft
        };

        // Each of the four shapes gets its own graph update so the tag is applied per quad.
        for (int shapeIndex = 0; shapeIndex < outOfBoundsPositions.Length; shapeIndex++)
        {
            //Rotate and translate all the points
            for (int pointIndex = 0; pointIndex < outOfBoundsPositions[shapeIndex].Length; pointIndex++)
            {
                // Points rotate by the level's angles about the origin, then shift to the level
                // center.
                outOfBoundsPositions[shapeIndex][pointIndex] = VectorExt.RotatePointAroundPivot(outOfBoundsPositions[shapeIndex][pointIndex], Vector3.zero, level.transform.eulerAngles) + recenteredLevelBoxPosition;
                // The grid lies in the XZ plane, so 2D y becomes z before the shape is built.
                outOfBoundsPositions[shapeIndex][pointIndex] = VectorExt.FlipYAndZ(outOfBoundsPositions[shapeIndex][pointIndex]);
            }

            // The true flag makes the shape convex, which matches these rectangular quads.
            GraphUpdateShape shape = new GraphUpdateShape(outOfBoundsPositions[shapeIndex], true, transform.localToWorldMatrix, 1f);

            GraphUpdateObject guo = new GraphUpdateObject(shape.GetBounds());
            guo.shape = shape;
            guo.modifyTag = true;
            // Tag 1 marks out-of-bounds nodes in the graph.
            guo.setTag = (PathfindingTag)1u; //Out of bounds tag
            guo.updatePhysics = false;
            guo.nnConstraint.graphMask = new GraphMask(1);                    

            pathfinder.UpdateGraphs(guo);
        }       
    }

    /// <summary>
    /// Tags one rotated rectangle with tag 1. extents are half sizes, so extents (2,1) covers a 4
    /// by 2 area around worldPosition.
    /// </summary>
    public void TagAreaAsOutOfBounds (Vector2 worldPosition, Vector2 extents, Quaternion rotation)
    {
        Vector3[] outOfBoundsPositions = new Vector3[]
        {
            new Vector2(-extents.x, -extents.y),
            new Vector2(-extents.x, extents.y),
            new Vector2(extents.x, extents.y),
            new Vector2(extents.x, -extents.y) 
        };

        //Rotate and translate all the points
        for (int pointIndex = 0; pointIndex < outOfBoundsPositions.Length; pointIndex++)
        {
            // Same rotate, translate and flip steps as SetOutOfBoundsTags, but around this
            // rectangle's own center.
            outOfBoundsPositions[pointIndex] = (Vector2)VectorExt.RotatePointAroundPivot(outOfBoundsPositions[pointIndex], Vector3.zero, rotation.eulerAngles) + worldPosition;
            outOfBoundsPositions[pointIndex] = VectorExt.FlipYAndZ(outOfBoundsPositions[pointIndex]);
        }

        GraphUpdateShape shape = new GraphUpdateShape(outOfBoundsPositions, true, transform.localToWorldMatrix, 1f);

        GraphUpdateObject guo = new GraphUpdateObject(shape.GetBounds());
        guo.shape = shape;
        guo.modifyTag = true;
        guo.setTag = (PathfindingTag)1u; //Out of bounds tag
        guo.updatePhysics = false;
        // No graph mask is set, unlike SetOutOfBoundsTags, so the update is not limited to graph
        // 0.
        pathfinder.UpdateGraphs(guo);
    }

    /// <summary>
    /// Queues a work item that runs while pathfinding is paused, then rebuilds teleportal links.
    /// Each entry node gets a one-way link to its exit node and a two-way link to the nearest
    /// walkable node, is made walkable with tag 3, and is recorded for clearing next time.
    /// </summary>
    public void ConnectTeleportalPaths()
    {
        if (level == null || level.allTeleportals == null || level.allTeleportals.Length == 0)
        {
            return;
        }

        // Levels can opt out, which leaves AIs unaware of teleportals.
        if (!level.includeTeleportalsInPathfinding)
        {
            //This level doesn't include its teleportals in pathfinding
            return;
        }

        //Make sure the pathfinding thread is done before working with the nodes
        AstarPath.active.AddWorkItem(new System.Action<IWorkItemContext>(delegate (IWorkItemContext ctx)
        {
            // `level` is read when the work item runs, not when it was queued.
            if (teleportalNodeLinks == null)
            {
                teleportalNodeLinks = new List<GridNode>(level.allTeleportals.Length);
            }
            else if (teleportalNodeLinks.Count > 0)
            {
                //Clear old connections
                for (int i = 0; i < teleportalNodeLinks.Count; i++)
                {
                    // The true flag removes the reverse links too, so connections from entrance
                    // nodes back to old teleportal nodes go as well.
                    teleportalNodeLinks[i].ClearCustomConnections(true);
                }
                teleportalNodeLinks.Clear();
            }            

            if (level != null && level.allTeleportals != null)
            {                
                //Connect all teleportals with each other
                for (int i = 0; i < level.allTeleportals.Length; i++)
                {
                    // Only teleportals with an exit that are flagged safe for AIs get links.
                    if (level != null && level.allTeleportals[i] != null && level.allTeleportals[i].exit != null && level.allTeleportals[i].isSafeForAIs)
                    {
                        //Get the node that is underneath the teleportal
                        GridNode teleportalNode = AstarPath.active.GetNearest(level.allTeleportals[i].transform.position).node as GridNode;

                        //Get the node the teleport connects to
                        GridNode teleportalExitNode = AstarPath.active.GetNearest(level.allTeleportals[i].exit.transform.position).node as GridNode;

                        //Connect the two nodes
                        teleportalNode.AddConnection(teleportalExitNode, 0); //NodeLink3 doesn't seem to work since it's getting deprecated, so just made a generic connection between nodes here

                        //Find nearest node to entry node that is walkable by AI and connect it, to make sure AIs can always get out of the teleporter
                        NNConstraint nnConstraint = NNConstraint.None;
                        // Constrained to walkable nodes on graph 0, regardless of tag, so an
                        // out-of-bounds tag does not block the exit link.
                        nnConstraint.constrainWalkability = true;
                        nnConstraint.walkable = true;
                        nnConstraint.constrainTags = false;
                        nnConstraint.graphMask = GraphMask.FromGraphIndex(0);                        
                        GridNode teleportalEntrance = AstarPath.active.GetNearest(teleportalNode.position, nnConstraint).node as GridNode;
                        // The check prevents duplicate links when the nearest walkable node is
                        // already connected.
                        if (!teleportalNode.ContainsConnection(teleportalEntrance))
                        {
                            teleportalNode.AddConnection(teleportalEntrance, 0);
                            teleportalEntrance.AddConnection(teleportalNode, 0);
                        }

                        //Make sure AIs will treat entry node as being walkable
                        teleportalNode.Walkable = true;
                        // Tag 3 sets entry nodes apart from out-of-bounds nodes (tag 1), so
                        // seekers can treat them by their own tag rules.
                        teleportalNode.Tag = 3;

                        //Update the paths for the teleportNode so that the AI's will take this connection into account
                        AstarPath.active.data.gridGraph.CalculateConnectionsForCellAndNeighbours(teleportalNode.XCoordinateInGrid, teleportalNode.ZCoordinateInGrid);
                        // Recalculating both cells refreshes neighbor connections after the
                        // walkability change.
                        AstarPath.active.data.gridGraph.CalculateConnectionsForCellAndNeighbours(teleportalEntrance.XCoordinateInGrid, teleportalEntrance.ZCoordinateInGrid);

                        //Debug
                        Vector3 nodeWorldPos = AstarPath.active.GetNearest(level.allTeleportals[i].transform.position).position;
                        // Debug-only lines showing where the entry node was moved to for a
                        // walkable neighbor.
                        Vector3 fixedNodeWorldPos = AstarPath.active.GetNearest(teleportalNode.position, nnConstraint).position;
                        Debug.DrawLine(nodeWorldPos, fixedNodeWorldPos, Color.magenta, 1f);

                        // Only linked nodes are recorded, so the next rebuild clears exactly
                        // these.
                        teleportalNodeLinks.Add(teleportalNode);
                    }
                }
            }
            
            // Tell the graph update thread to carry out the graph updates we have given it
            // Will only be carried out after the next call to AstarPath.FlushGraphUpdates
            ctx.QueueFloodFill();
        }));
    }

    /// <summary>
    /// Chooses among graph 0 and every moving-floor graph. For each, it finds the nearest walkable
    /// node to point within √7 ≈ 2.65 units, then keeps the graph whose node lies closest to
    /// targetPosition. If no graph qualifies, it returns an empty mask.
    /// </summary>
    public GraphMask GetBestGraphForTarget (Vector3 point, Vector3 targetPosition)
    {   
        NearestNodeConstraint nearest = NearestNodeConstraint.None;
        nearest.walkable = NearestNodeConstraint.WalkabilityConstraint.Walkable;
        nearest.tags = -1;
        // Compared with squared distance, so 7 is the squared limit, about 2.65 units.
        float maximumDistanceSqr = 7f;
        float bestNodeDistanceToTargetSqr = float.MaxValue;
        GraphMask graphMask = GraphMask.FromGraphIndex(0);
        // An empty mask is what callers receive when no node is close enough.
        GraphMask bestGraphMask = new GraphMask(0);

        //Compile graph mask of any moving floor that is under the given point
        for (int i = 0; i < level.allMovingFloors.Length; i++)
        {
            // The mask of every moving floor is ORed in, whatever lies under the point.
            graphMask |= level.allMovingFloors[i].graphMask;            
        }

        for (int index = 0; index < AstarPath.active.data.graphs.Length; index++)
        {
            // Graphs outside the combined mask are skipped entirely.
            if (graphMask.Contains(AstarPath.active.data.graphs[index]))
            {
                Vector3 transformedPoint = point;
                Vector3 transformedTargetPosition = targetPosition;
                // Moving-floor graphs store nodes in floor-local space, so both points are
                // inverse-transformed into that floor's space.
                if (index > 0)
                {
                    //Transform the position if it is on a different, moving pathfinder grid
                    for (int j = 0; j < level.allMovingFloors.Length; j++)
                    {
                        if (level.allMovingFloors[j].graphMask == GraphMask.FromGraph(AstarPath.active.data.graphs[index]))
                        {
                            transformedPoint = level.allMovingFloors[j].GetInverseTransformPoint(transformedPoint);
                            transformedTargetPosition = level.allMovingFloors[j].GetInverseTransformPoint(targetPosition);
                            break;
                        }
                    }
                }                

                // tags = -1 accepts nodes with any tag, so out-of-bounds nodes can still match.
                NNInfoInternal nearestNode = AstarPath.active.data.graphs[index].GetNearest(transformedPoint, nearest);
                if (nearestNode.node == null)
                {
                    Debug.Log("This graph does not have any nearest nodes that meet the constraints");
                    continue;
                }

                Vector3 nodePosition = (Vector3)nearestNode.node.position;
                // For example, a node 2 units from point gives 4 ≤ 7 and qualifies, while one 3
                // units away gives 9 and is skipped.
                if ((nodePosition - transformedPoint).sqrMagnitude <= maximumDistanceSqr)
                {
                    float nodeDistanceToTargetSqr = (nodePosition - transformedTargetPosition).sqrMagnitude;
                    // Ties keep the earlier graph, so graph 0 wins when distances match.
                    if (nodeDistanceToTargetSqr < bestNodeDistanceToTargetSqr)
                    {
                        bestNodeDistanceToTargetSqr = nodeDistanceToTargetSqr;
                        bestGraphMask = GraphMask.FromGraph(AstarPath.active.data.graphs[index]);
                    }
                }
            }
        }
        
        // The returned mask holds a single graph, or none.
        return bestGraphMask;
    }

    /// <summary>
    /// Checks each gate in turn and returns at the first failure. Only after all gates pass does it
    /// search for a spawn point. The attempt counter goes up even when no point is found.
    /// </summary>
    void AttemptToSpawnPowerup ()
    {
        // A threshold at or below zero blocks every spawn on the level.
        if (powerupsCollectedSoFar >= powerupsCollectedThreshold)
        {
            return;
        }

        // With maxSpawnedPowerups 1, a new powerup spawns only after the previous one is gone.
        if (GameManager.Instance.spawnedPowerups.Count >= maxSpawnedPowerups)
        {
            return;
        }

        if (GameManager.Instance.OpponentsLeftStandingNow(true) <= 1)
        {
            //Don't spawn any new powerups when nobody is left to fight over them
            return;
        }

        if (powerupsSpawnedThisRound > SettingsManager.Instance.MatchSettings.playersHaveLives)
        {
            return;
        }

        // The counter is checked before it goes up, so attempts 0 through 6 proceed, 7 per level
        // at most.
        if (powerupSpawnAttemptsThisRound > 6)
        {
            return;
        }

        //Don't spawn powerups if all players have finished collecting the remaining ones
        if (possiblePowerups.Count < 4 && SettingsManager.Instance.MatchSettings.availablePowerups != PowerupType.ReverseInputs)
        {
            //There are only a few collectible powerups left
            bool allCollected = true;
            // allCollected stays true only if every player's powerupHistory has at least as many
            // entries as possiblePowerups. With no players it stays true and spawning stops.
            for (int i = 0; i < GameManager.Instance.players.Count; i++)
            {
                //Check if a player has them all
                if (GameManager.Instance.players[i].powerupHistory.Count < possiblePowerups.Count)
                {
                    allCollected = false;
                    break;
                }
            }

            if (allCollected)
            {
                Debug.Log("All possible powerups collected by all players!");
                return;
            }
        }

        // The point comes from FindSuitablePowerupSpawnPoint, which only returns true with a point
        // already cleared by IsSpawnPointClear.
        if (FindSuitablePowerupSpawnPoint(out powerupSpawnPoint) && Chance.PercentageTrue(100f))
        {
            //Spawn it
            GameObject powerup = Instantiate(powerupPrefab, powerupSpawnPoint, Quaternion.identity);
            powerup.GetComponent<Powerup>().interpolatedTransform.ForgetPreviousTransforms();
            GameManager.Instance.spawnedPowerups.Add(powerup);
            powerupsSpawnedThisRound++;
            Debug.Log("Spawned powerup!");
        }

        // Counts failed searches too, so a crowded level runs out of attempts sooner.
        powerupSpawnAttemptsThisRound++;
    }

    public bool FindSuitablePowerupSpawnPoint(out Vector2 point)
    {
        //Choose a suitable powerup spawn point
        int spawnAttempts = 20;
        // Point stays zero when all 20 tries fail.
        point = Vector2.zero;

        //Try to spawn powerup on the opposite side of the level to the player with the most powerups
        Vector2 normalizedOppositeSide = GameManager.Instance.GetPlayerWithMostPowerups(true).transform.position.normalized;
        // The direction is the negated, normalized position of the leading player, rotated into
        // level space. For example, a leader at (10,0) gives (-1,0), so candidates lie along the
        // left half of the horizontal axis.
        normalizedOppositeSide = VectorExt.RotatePointAroundPivot(-normalizedOppositeSide, Vector2.zero, -level.transform.eulerAngles);

        for (int i = 0; i < spawnAttempts; i++)
        {        
            // Each axis samples a magnitude between 3 and half-size minus 3, scaled by the
            // direction's component. A zero component pins that axis to 0, and the result goes
            // through the boundary transform.
            Vector2 possibleSpawnPoint = levelBoundary.transform.TransformPoint(new Vector2(Random.Range(3f, levelBoundary.size.x * 0.5f - 3f) * normalizedOppositeSide.x, Random.Range(3f, levelBoundary.size.y * 0.5f - 3f) * normalizedOppositeSide.y));

            if (IsSpawnPointClear(possibleSpawnPoint))
            {
                point = possibleSpawnPoint;
                return true;
            }
        }

        return false;
    }

    public bool FindSuitableDiscSpawnPoint(out Vector3 point)
    {        
        int spawnAttempts = 40;
        point = Vector2.zero;

        //Try to spawn a disc on the opposite side of the level to the players overall
        Vector2 oppositeSide = new Vector2(Random.Range(-1f, 1f), Random.Range(-1f,1f));
        // Only living players count toward the average. The default random direction is kept when
        // the average lies within 0.01 of the origin.
        Vector2 averagePlayerPosition = Vector3.zero;
        int averagePlayerCount = 0;
        for (int i = 0; i < GameManager.Instance.players.Count; i++)
        {
            if (GameManager.Instance.players[i].actorState != Actor.ActorState.Dead)
            {
                averagePlayerCount++;
                averagePlayerPosition += (Vector2)GameManager.Instance.players[i].transform.position;
            }
        }
        // Averages the summed positions over the living players counted above.
        averagePlayerPosition /= averagePlayerCount;
        // Near the world origin the players are centred, so a random direction is used instead of
        // the opposite side.
        if (averagePlayerPosition.magnitude > 0.01f)
        {
            oppositeSide = VectorExt.RotatePointAroundPivot(-averagePlayerPosition.normalized, Vector2.zero, -level.transform.eulerAngles);
        }           

        for (int i = 0; i < spawnAttempts; i++)
        {
            // The range starts at 1 rather than 3, so discs may land closer to the center than
            // powerups.
            Vector2 possibleSpawnPoint = new Vector2(Random.Range(1f, levelBoundary.size.x * 0.5f - 3f) * oppositeSide.x, Random.Range(1f, levelBoundary.size.y * 0.5f - 3f) * oppositeSide.y);
            // The point rotates by the level's angles about the world origin, without the boundary
            // offset or position.
            possibleSpawnPoint = VectorExt.RotatePointAroundPivot(possibleSpawnPoint, Vector3.zero, level.transform.eulerAngles);

            if (IsSpawnPointClear(possibleSpawnPoint))
            {
                // The returned point gets a fixed z of -0.25, presumably the disc depth.
                point = (Vector3)possibleSpawnPoint + new Vector3(0f, 0f, -0.25f);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A point is clear only if all 9 hazard samples at radius 3 are on floor, nothing on the close
    /// layers lies within 3, and nothing on the far layers lies within 8.
    /// </summary>
    bool IsSpawnPointClear (Vector2 possibleSpawnPoint)
    {
        // Any nonzero count rejects the point, including obstacle hits counted while the center is
        // off floor.
        if (HazardContactPoints(possibleSpawnPoint, 3f) > 0)
        {
            return false;
        }

        if (Physics2D.OverlapCircle(possibleSpawnPoint, 3f, powerupSpawnAvoidLayersClose))
        {
            return false;
        }

        if (Physics2D.OverlapCircle(possibleSpawnPoint, 8f, powerupSpawnAvoidLayersFar))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Rebuilds the pool, the scratch list and the queue from scratch, then keeps only the types
    /// enabled in match settings. Golden Disc drops seven types and lives mode drops
    /// ShrinkingBounds.
    /// </summary>
    public void BuildPossiblePowerups()
    {
        possiblePowerups = new List<PowerupType>();
        usefulPowerups = new List<PowerupType>();
        removedPowerups = new Queue<PowerupType>();

        // Iterating powerupProbabilities fixes the order of possiblePowerups.
        foreach (PowerupType powerupType in powerupProbabilities)
        {  
            if (SettingsManager.Instance.MatchSettings.availablePowerups.HasPowerup(powerupType))
            {
                possiblePowerups.Add(powerupType);
            }            
        }

        // Each while loop removes every copy of one type. The source list holds each type once, so
        // each loop runs at most once.
        if (SettingsManager.Instance.matchType == SettingsManager.MatchType.GoldenDisc)
        {
            //Remove powerups that are too powerful and incompatible for the golden disc match
            while (possiblePowerups.Contains(PowerupType.ShrinkingBounds))
            {
                possiblePowerups.Remove(PowerupType.ShrinkingBounds);
            }
            while (possiblePowerups.Contains(PowerupType.TeleportDisc))
            {
                possiblePowerups.Remove(PowerupType.TeleportDisc);
            }
            while (possiblePowerups.Contains(PowerupType.ControlledDisc))
            {
                possiblePowerups.Remove(PowerupType.ControlledDisc);
            }
            while (possiblePowerups.Contains(PowerupType.ExtraDisc))
            {
                possiblePowerups.Remove(PowerupType.ExtraDisc);
            }
            while (possiblePowerups.Contains(PowerupType.DashThroughWalls))
            {
                possiblePowerups.Remove(PowerupType.DashThroughWalls);
            }
            while (possiblePowerups.Contains(PowerupType.MoveFaster))
            {
                possiblePowerups.Remove(PowerupType.MoveFaster);
            }
            while (possiblePowerups.Contains(PowerupType.DrillDisc))
            {
                possiblePowerups.Remove(PowerupType.DrillDisc);
            }
        }

        // Lives mode removes ShrinkingBounds even if it is enabled in settings.
        if (SettingsManager.Instance.PlayersHaveLives)
        {
            //Remove powerups that don't work well in Living with Disaster
            while (possiblePowerups.Contains(PowerupType.ShrinkingBounds))
            {
                possiblePowerups.Remove(PowerupType.ShrinkingBounds);
            }
        }
    }

    /// <summary>
    /// Draws random types from a copy of the pool, dropping any the player already holds, ExtraDisc
    /// when the player has more than one disc including pending, SlimeDisc while FireDisc is
    /// active, and a disallowed ShrinkingBounds. If nothing passes, it picks from the whole pool. A
    /// chance roll can then replace the pick with ReverseInputs.
    /// </summary>
    public PowerupType SelectRandomPower(Player player, Powerup collectedPowerup = null)
    {
        //Check if this powerup should be in the pool
        if (SettingsManager.Instance.MatchSettings.availablePowerups == PowerupType.ReverseInputs)
        {
            //Special case: In conventionMode, only one powerup (ReverseInputs) is available
            return PowerupType.ReverseInputs;
        }

        // None is returned only if every branch below leaves it unchanged.
        PowerupType powerupType = PowerupType.None;

        //Assign a new powerup
        usefulPowerups.Clear();
        // ConvertAll copies the list, so removing entries from usefulPowerups does not change
        // possiblePowerups.
        usefulPowerups = possiblePowerups.ConvertAll(x => x); //Clone                 

        if (usefulPowerups.Count > 0)
        {
            //Try to find a useful new powerup for the player
            do
            {
                // Unity's integer Random.Range excludes its maximum, so any index in the list can
                // be drawn.
                powerupType = usefulPowerups[Random.Range(0, usefulPowerups.Count)];

                //If player already has this powerup, there is no point in using it again at this stage
                if (player.activePowerup.HasPowerup(powerupType) 
                    || ((powerupType == PowerupType.ExtraDisc && player.HasDiscs + player.pendingDiscs > 1) 
                        || (powerupType == PowerupType.SlimeDisc && player.activePowerup.HasPowerup(PowerupType.FireDisc))))
                {
                    usefulPowerups.Remove(powerupType);
                    continue;
                }

                // ShrinkingBounds also requires the rules in IsShrinkingBoundsPowerupAllowed.
                if (powerupType == PowerupType.ShrinkingBounds && !IsShrinkingBoundsPowerupAllowed(collectedPowerup))
                {
                    usefulPowerups.Remove(powerupType);
                    continue;
                }

                break;
            } while (usefulPowerups.Count > 0);
        }
        
        // An empty list means every type was rejected, so the fallback ignores the usefulness
        // rules.
        if (usefulPowerups.Count == 0)
        {
            //No new powerups so just select any random one, excluding shrinking bounds if it won't work right now
            int possiblePowerupIndex = Random.Range(0, possiblePowerups.Count);
            powerupType = possiblePowerups[possiblePowerupIndex];
            // One re-pick offsets the index by r in [0, Count - 2). With a Count of 10 and index
            // 3, the new index is one of 3 to 9, or 0.
            if (powerupType == PowerupType.ShrinkingBounds && !IsShrinkingBoundsPowerupAllowed(collectedPowerup))
            {
                //Shuffle index for next powerup
                possiblePowerupIndex = (possiblePowerupIndex + Random.Range(0, possiblePowerups.Count - 2)) % possiblePowerups.Count;
                powerupType = possiblePowerups[possiblePowerupIndex];
            }
        }

        //Bonus: The more powerups the player already has, the higher the chance of reverse inputs
        float addedReverseInputsChance = EnumExt.CountSetFlags((ulong)player.activePowerup) * 0.25f;
        // The chance is 5% plus 0.25% per active powerup flag; 3 flags gives 5.75%. It applies
        // only after the first powerup of the match, outside convention mode, and only when
        // ReverseInputs is enabled.
        if (powerupsCollectedSoFar > 0 && !SettingsManager.Instance.GameOptions.conventionMode && SettingsManager.Instance.MatchSettings.availablePowerups.HasPowerup(PowerupType.ReverseInputs) && Chance.PercentageTrue(5f + addedReverseInputsChance))
        {
            powerupType = PowerupType.ReverseInputs;
        }
        else
        {
            // A ReverseInputs replacement is not counted, so it does not use up the level's
            // threshold.
            powerupsCollectedSoFar++;
        }

        return powerupType;
    }

    /// <summary>
    /// Allowed only in DeathMatch, for a powerup that has no parent, and while no shrink or sudden
    /// death is running.
    /// </summary>
    bool IsShrinkingBoundsPowerupAllowed(Powerup collectedPowerup)
    {
        // Every other match type refuses ShrinkingBounds here.
        if (SettingsManager.Instance.matchType != SettingsManager.MatchType.DeathMatch)
        {
            return false;
        }

        // A null collectedPowerup passes this check.
        if (collectedPowerup != null && collectedPowerup.transform.parent != null)
        {
            //Powerups that are parented to another object can't give shrinking bounds
            return false;
        }

        // A second shrink is never granted while one is running.
        if (isLevelBoundaryShrinking || GameManager.Instance.suddenDeathStarted)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Moves a granted type out of the pool into the queue. Once the queue holds more than 4, the
    /// oldest returns. A pool of 9 or more settles 4 smaller than its start; smaller pools stop
    /// shrinking once they reach 4.
    /// </summary>
    public void CyclePossiblePowerups(PowerupType power)
    {
        // Golden Disc leaves the pool fixed.
        if (SettingsManager.Instance.matchType == SettingsManager.MatchType.GoldenDisc)
        {
            //Prevent the pool from being cycled too quickly in Golden Disc mode, since the collectible pool is smaller there
            return;
        }

        //If the list gets too small, powerups will repeat
        if (possiblePowerups.Count <= 4)
        {
            return;            
        }
        
        // Remove the selected powerups from the list
        possiblePowerups.Remove(power);
        // A queue of 4 holds a type out until four more grants have passed.
        removedPowerups.Enqueue(power);

        // Dequeuing one type per enqueue keeps the queue at 4 from then on.
        if (removedPowerups.Count > 4)
        {
            // Re-add removedPowerups powerups after removedPowerups other powerups
            possiblePowerups.Add(removedPowerups.Dequeue());
        }
    }

    /// <summary>
    /// Picks the spawn point farthest from its nearest living player. It skips points overlapping
    /// an obstacle and, in Golden Disc, points within 10 units of the golden disc. If every point
    /// is skipped, a random spawn point is returned.
    /// </summary>
    public Vector3 FindRandomPlayerRespawnPoint()
    {
        List<Vector3> playerPositions = new List<Vector3>();        

        for (int i = 0; i < GameManager.Instance.players.Count; i++)
        {
            if (GameManager.Instance.players[i].actorState != Actor.ActorState.Dead)
            {
                playerPositions.Add(GameManager.Instance.players[i].transform.position);                
            }
        }        

        // Starting at -1 means the first point that isn't skipped is always accepted. With no
        // living players, every distance stays at MaxValue and the first such point wins.
        float maxDistanceSqr = -1;
        // Default result used when no spawn point passes the filters below.
        Vector3 respawnPosition = level.playerSpawnPoints[Random.Range(0, level.playerSpawnPoints.Count - 1)].position;

        // Stays null outside Golden Disc or when no active disc is golden, which turns off the
        // distance check below.
        Transform goldenDiscTest = null;
        if (SettingsManager.Instance.matchType == SettingsManager.MatchType.GoldenDisc)
        {
            for (int i = 0; i < GameManager.Instance.activeDiscs.Count; i++)
            {
                if (GameManager.Instance.activeDiscs[i].IsGoldenDisc)
                {
                    goldenDiscTest = GameManager.Instance.activeDiscs[i].transform;
                    break;
                }
            }
        }

        // Layer mask for the "Obstacle" layer, used to skip blocked spawn points within 0.5 units.
        int layerMask = LayerMask.GetMask("Obstacle");
        for (int i = 0; i < level.playerSpawnPoints.Count; i++)
        {
            if (Physics2D.OverlapCircle(level.playerSpawnPoints[i].position, 0.5f, layerMask) != null)
            {
                continue; //Ignore obstacles
            }

            // For example, with players 3 and 8 units away, this becomes 9, and the point with the
            // largest such value is chosen.
            float nearestPlayerDistanceSqr = float.MaxValue;

            for (int j = 0; j < playerPositions.Count; j++)
            {
                float distanceSqr = (level.playerSpawnPoints[i].position - playerPositions[j]).sqrMagnitude;
                if (distanceSqr < nearestPlayerDistanceSqr)
                {       
                    nearestPlayerDistanceSqr = distanceSqr;
                }
            }

            // Golden Disc: exclude spawn points that are too close to the disc
            if (SettingsManager.Instance.matchType == SettingsManager.MatchType.GoldenDisc && goldenDiscTest != null)
            {
                // The distance is a plain magnitude, not squared, compared against 10 units.
                if ((level.playerSpawnPoints[i].position - goldenDiscTest.transform.position).magnitude < levelBoundaryShrunkWidth)
                {
                    continue;
                }
            }

            // Strict comparison, so ties keep the earlier spawn point.
            if (nearestPlayerDistanceSqr > maxDistanceSqr)
            {
                respawnPosition = level.playerSpawnPoints[i].position;
                maxDistanceSqr = nearestPlayerDistanceSqr;
            }
        }
        Debug.DrawLine(respawnPosition, respawnPosition + (Vector3)Vector2.one, Color.magenta, 1f); // Debug

        // z is replaced by the actor depth, so only x and y come from the spawn point.
        return new Vector3(respawnPosition.x, respawnPosition.y, Actor.zPos);
    }

    /// <summary>
    /// Returns the closest spawn point to pos, or pos itself when the level has none.
    /// </summary>
    public Vector3 FindNearestRespawnPoint(Vector3 pos)
    {
        // Ties keep the earlier point. The result's z is replaced by Actor.zPos, including when
        // the input position is returned.
        float minDist = float.MaxValue;
        Vector3 respawnPosition = pos;

        for (int i = 0; i < level.playerSpawnPoints.Count; i++)
        {
            if ((level.playerSpawnPoints[i].position - pos).magnitude < minDist)
            {
                respawnPosition = level.playerSpawnPoints[i].position;
                minDist = (level.playerSpawnPoints[i].position - pos).magnitude;
            }
        }
        Debug.DrawLine(respawnPosition, respawnPosition + (Vector3)Vector2.one, Color.magenta, 1f); //Debug

        return new Vector3(respawnPosition.x, respawnPosition.y, Actor.zPos);
    }

    /// <summary>
    /// Tries up to 8 random points inside the boundary rectangle, rotated about its center, and
    /// rejects any that touch a hazard within 3 units or an obstacle within 1. If all fail, the
    /// last rejected point is returned.
    /// </summary>
    public Vector2 GetRandomPointInLevelBounds()
    {
        Vector2 randomPoint = Vector2.zero;

        // Distance from hazards and obstacles is not guaranteed when all 8 tries fail.
        for (int i = 0; i < 8; i++)
        {
            //Pick a random position in the level bounds
            Vector2 levelBounds = -Singleton<LevelManager>.Instance.levelBoundary.size * 0.5f;
            // Half-size is negated here, so the two ranges run from +half to -half and still cover
            // the whole width and height.
            randomPoint = VectorExt.RotatePointAroundPivot((Vector2)levelBoundary.transform.position + new Vector2(Random.Range(-levelBounds.x, levelBounds.x), Random.Range(-levelBounds.y, levelBounds.y)), levelBoundary.transform.position, levelBoundary.transform.eulerAngles);

            //Make sure not too close to hazards or obstacles
            if (IsPositionTouchingHazard(randomPoint, 3f)
                || Physics2D.OverlapCircle(randomPoint, 1f, 1 << LayerMask.NameToLayer("Obstacle")))
            {
                continue;
            }

            //Position accepted
            return randomPoint;
        }

        // Returns the last candidate, even though it failed the checks.
        return randomPoint;
    }

    /// <summary>
    /// Samples the center plus 8 compass points at radius, with the north sample at 1.25 times
    /// radius. Each sample off floor counts 1. Once the center is off floor, each later sample on
    /// an obstacle adds 1 more, so results range from 0 to 17.
    /// </summary>
    public int HazardContactPoints(Vector2 position, float radius, bool includeObstacles = true)
    {
        // The center is written first so its result is known before the ring samples are checked
        // for obstacles.
        hazardCollisionPoints[0] = position + Vector2.zero;
        // Only the north sample reaches farther, to 1.25 times radius.
        hazardCollisionPoints[1] = position + radius * 1.25f * new Vector2(0, 1).normalized;
        hazardCollisionPoints[2] = position + radius * new Vector2(1, 1).normalized;
        hazardCollisionPoints[3] = position + radius * new Vector2(1, 0).normalized;
        hazardCollisionPoints[4] = position + radius * new Vector2(1, -1).normalized;
        hazardCollisionPoints[5] = position + radius * new Vector2(0, -1).normalized;
        hazardCollisionPoints[6] = position + radius * new Vector2(-1, -1).normalized;
        hazardCollisionPoints[7] = position + radius * new Vector2(-1, 0).normalized;
        hazardCollisionPoints[8] = position + radius * new Vector2(-1, 1).normalized;

        // For example, a center off floor with 5 ring samples off floor and 3 ring samples on
        // obstacles gives 6 + 3 = 9.
        int amountOverHazard = 0;
        bool centerIsOnHazard = false;

        for (int i = 0; i < hazardCollisionPoints.Length; i++)
        {
            // Not overlapping any floor layer is what counts as a hazard here.
            if (!Physics2D.OverlapPoint(hazardCollisionPoints[i], floorLayers))
            {
                amountOverHazard++;
                if (i == 0)
                {
                    centerIsOnHazard = true;
                }
            }

            // Obstacles add to the count only when the center is off floor and includeObstacles is
            // true.
            if (includeObstacles && centerIsOnHazard && i > 0 && Physics2D.OverlapPoint(hazardCollisionPoints[i], 1 << LayerMask.NameToLayer("Obstacle")))
            {
                amountOverHazard++;
            }
        }        

        // Callers compare the result with thresholds: any contact, or more than 8.
        return amountOverHazard;
    }

    /// <summary>
    /// True as soon as any of the same 9 samples lands on a floor collider not tagged TrapFloor.
    /// </summary>
    public bool IsPointOnSolidGround(Vector2 position, float radius)
    {
        hazardCollisionPoints[0] = position + Vector2.zero;
        hazardCollisionPoints[1] = position + radius * 1.25f * new Vector2(0, 1).normalized;
        hazardCollisionPoints[2] = position + radius * new Vector2(1, 1).normalized;
        hazardCollisionPoints[3] = position + radius * new Vector2(1, 0).normalized;
        hazardCollisionPoints[4] = position + radius * new Vector2(1, -1).normalized;
        hazardCollisionPoints[5] = position + radius * new Vector2(0, -1).normalized;
        hazardCollisionPoints[6] = position + radius * new Vector2(-1, -1).normalized;
        hazardCollisionPoints[7] = position + radius * new Vector2(-1, 0).normalized;
        hazardCollisionPoints[8] = position + radius * new Vector2(-1, 1).normalized;

        for (int i = 0; i < hazardCollisionPoints.Length; i++)
        {
            // Only the first floor collider found at each point is checked for the tag.
            Collider2D contactCollider = Physics2D.OverlapPoint(hazardCollisionPoints[i], floorLayers);
            // A point over trap floor counts as not solid, the same as no floor at all.
            if (contactCollider != null && !contactCollider.CompareTag("TrapFloor"))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A single point with no floor under it counts as a hazard.
    /// </summary>
    public bool IsPointOnHazard(Vector2 point)
    {
        if (!Physics2D.OverlapPoint(point, floorLayers))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// More than 8 means nine contacts, for example all samples off floor, or the center off floor
    /// with obstacle hits added.
    /// </summary>
    public bool IsPositionOverHazard(Vector2 position, float radius)
    {
        // Obstacle hits count, because the default includeObstacles is true.
        if (HazardContactPoints(position, radius) > 8)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// With the default of 0, a single contact point is enough.
    /// </summary>
    public bool IsPositionTouchingHazard(Vector2 position, float radius, int minContactPoints = 0)
    {
        if (HazardContactPoints(position, radius) > minContactPoints)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Fire needs floor under the point and no extinguishing collider.
    /// </summary>
    public bool CanFireSpawnAt (Vector2 point)
    {
        if (IsPointOnHazard(point))
        {
            return false;
        }

        // Any collider on the extinguishing layers rejects the point.
        if (Physics2D.OverlapPoint(point, extinguishingLayers))
        {
            return false;
        }

        return true;
    }
    /// <summary>
    /// Ice needs floor under the point and ignores extinguishing layers.
    /// </summary>
    public bool CanIceSpawnAt(Vector2 point)
    {
        if (IsPointOnHazard(point))
        {
            return false;
        }

        return true;
    }

    //called by triggers when starting tutorial
    public void OnTutorialSwitchFlipped()
    {
        // Nothing happens until every human has finished. Then the active switches fire after a
        // random 1 to 3 s each, and every player, bots included, is marked complete.
        if (HaveAllHumansCompletedTutorial())
        {
            for (int i = 0; i < level.allSwitches.Length; ++i)
            {
                if (level.allSwitches[i].isActive)
                {                    
                    // Each switch gets its own delay, so they trigger at staggered times.
                    level.allSwitches[i].ActivateAfterDelay(Random.Range(1f, 3f));
                }
            }

            // Bots are marked too, so later checks see the tutorial as complete for everyone.
            for (int p = 0; p < GameManager.Instance.players.Count; p++)
            {
                GameManager.Instance.players[p].hasCompletedTutorial = true;
            }
        }
    }

    /// <summary>
    /// A player with no PlayerAI component counts as human. The method returns true once completed
    /// humans reach numPlayers.
    /// </summary>
    bool HaveAllHumansCompletedTutorial()
    {
        int humanPlayersCompleted = 0;
        for (int p = 0; p < GameManager.Instance.players.Count; p++)
        {
            // Bots have PlayerAI, so they never count toward completion.
            if (GameManager.Instance.players[p].GetComponent<PlayerAI>() == null)
            {
                if (GameManager.Instance.players[p].hasCompletedTutorial)
                {
                    humanPlayersCompleted++;
                }
            }
        }

        // Greater-or-equal means completion holds once at least numPlayers humans are done.
        if (humanPlayersCompleted >= SettingsManager.Instance.numPlayers)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Returns a new list of assets whose requiredDLC equals the id, in levelAssets order; it is
    /// empty when none match.
    /// </summary>
    public List<LevelAsset> GetLevelAssetsByDLCID (DownloadableContentID dlcID)
    {
        List<LevelAsset> levels = new List<LevelAsset>();
        foreach (LevelAsset levelAsset in levelAssets)
        {
            if (levelAsset.requiredDLC == dlcID)
            {
                levels.Add(levelAsset);
            }
        }
        return levels;
    }

    /// <summary>
    /// Returns a manhole other than the original, starting the search at a random index and
    /// wrapping. It returns null when the level has no other manhole.
    /// </summary>
    public Manhole GetRandomOtherManhole(Manhole original, Vector2 controllerInput)
    {
        if (level.allManholes.Length == 0)
        {
            return null;
        }

        //Check all manholes in a random order, so teleporting tends to be random
        int randomStartingIndex = Random.Range(0, level.allManholes.Length);        
        // For example, with 4 manholes and a start of 2, the order checked is 2, 3, 0, 1.
        for (int i = 0; i < level.allManholes.Length; i++)
        {
            // The modulo wraps the search past the end of the array.
            int possibleIndex = (i + randomStartingIndex) % level.allManholes.Length;
            Manhole possibleManhole = level.allManholes[possibleIndex];
            if (possibleManhole == original)
            {
                continue;
            }

            //First possible manhole that isn't the one you started at
            return level.allManholes[possibleIndex];
        }

        // Reached only when the original is the only manhole in the level.
        return null;
    }

    /// <summary>
    /// Among manholes whose node is reachable from pos's node, returns the one closest in a
    /// straight line. It returns null when there is no graph, level, manhole or node.
    /// </summary>
    public Manhole GetNearestPathableManhole(Vector3 pos)
    {
        if (AstarPath.active == null)
        {
            return null;
        }

        if (level == null)
        {
            return null;
        }

        if (level.allManholes == null || level.allManholes.Length == 0)
        {
            return null;
        }

        // Nearest node to pos with no constraint, used as the start of the reachability test.
        GraphNode posNode = AstarPath.active.GetNearest(pos).node;
        if (posNode == null)
        {
            return null;
        }

        Manhole nearestManhole = null;
        float minDistSqr = float.MaxValue;        
        foreach (Manhole manhole in level.allManholes)
        {
            GraphNode manholeNode = AstarPath.active.GetNearest(manhole.transform.position).node;
            if (manholeNode == null)
            {
                continue;
            }

            // IsPathPossible tests graph connectivity only and does not compute a path.
            if (PathUtilities.IsPathPossible(posNode, manholeNode))
            {
                // Straight-line squared distance, not path length, decides which reachable manhole
                // wins.
                float distSqr = (manhole.transform.position - pos).sqrMagnitude;
                if (distSqr < minDistSqr)
                {
                    minDistSqr = distSqr;
                    nearestManhole = manhole;
                }
            }
        }

        return nearestManhole;
    }

}

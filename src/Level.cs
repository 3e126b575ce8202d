/*
 * Sets up and runs one level in the scene. Init must run before the cached child arrays are read.
 * It saves the current render settings, optionally shuffles player spawns, and caches child
 * colliders, obstacle corners and interactive components. It also orders the falling floors,
 * chooses day or night lighting and ambient audio, and prepares hide-and-seek props. While the
 * game is Playing, Update drops floors one at a time and times lightning on night levels.
 * allCorners is rebuilt lazily: MarkObstaclesDirty flags it, and EnsureCornersUpToDate, or
 * FixedUpdate while explosives are active, regenerates it, and OnDestroy puts back the render
 * settings saved by Init.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Pathfinding;
using UnityEngine.Rendering;
using DG.Tweening;

/// <summary>
/// Holds only a magnetism value; Level collects every active CameraMagnet among its children into
/// allCameraMagnets during Init.
/// </summary>
public class CameraMagnet : MonoBehaviour
{
    [Range(0.0f, 0.9f)] public float cameraMagnetism;
}

public class Level : MonoBehaviour
{
    [Header("Level Boundaries")]
    public bool destroyDiscsOOB;
    /// <summary>
    /// Bounds used by IsInBounds and as the size source for the falling-apart target point;
    /// IsInBounds treats every point as inside when this is null.
    /// </summary>
    public BoxCollider2D box;
    public bool allowPlayersOutOfBounds;
    public bool hideBounds;
    public TextAsset pathfindingGraph;

    /// <summary>
    /// Init shuffles the first players.Count entries in place for free-for-all matches with more
    /// than two players.
    /// </summary>
    public List<Transform> playerSpawnPoints = new List<Transform>();
    public List<Transform> discSpawnPoints = new List<Transform>();
    [Header("Spawn Points")]
    public int playerStartingDiscs;

    public Color fogColor = Color.white;
    public Color globalTintColorLight = Color.white;
    /// <summary>
    /// Tint for night levels, reapplied after each lightning flash.
    /// </summary>
    public Color globalTintColorDark = new Color(0.592f, 0.909f, 1.0f);
    /// <summary>
    /// Tint applied during each lightning flash.
    /// </summary>
    public Color globalTintColorFlash = new Color(0.8f, 1.0f, 1.0f);
    [Header("Lighting")]
    public GameObject lightingRigDay;
    public GameObject lightingRigNight;

    /// <summary>
    /// Four world-space corners per active Obstacle-layer box collider, added in the order
    /// bottom-left, top-left, bottom-right, top-right before rotation; stale between
    /// MarkObstaclesDirty and the next rebuild.
    /// </summary>
    [HideInInspector] public List<Vector3> allCorners = new List<Vector3>();
    [Header("Children")]
    [HideInInspector] public BoxCollider2D[] allMeshes;
    private bool cornersDirty = false;
    /// <summary>
    /// Resolved from the layer name in GetAllMeshes; GetAllCorners filters colliders against it, so
    /// GetAllMeshes must run first.
    /// </summary>
    private int obstacleLayer;
    [HideInInspector] public Switch[] allSwitches;
    [HideInInspector] public MovingObstacle[] allMovingObstacles;
    [HideInInspector] public MovingFloor[] allMovingFloors;
    [HideInInspector] public Teleportal[] allTeleportals;
    [HideInInspector] public Manhole[] allManholes;
    [HideInInspector] public FallingFloor[] allFallingFloors;
    [HideInInspector] public FoliagePatch[] allFoliagePatches;
    [HideInInspector] public List<InteractiveObstacle> allInteractiveObstacles;
    [HideInInspector] public CameraMagnet[] allCameraMagnets;
    /// <summary>
    /// Sorted nearest-first to a random point; Update takes floors from the end, so the farthest
    /// floors fall first and those near the point fall last.
    /// </summary>
    [HideInInspector] public List<FallingFloor> fallingFloorPlaylist = new List<FallingFloor>();
    public bool isTutorialLevel;
    public bool isFallingApart;
    /// <summary>
    /// Base seconds between floor drops, and also the delay before the first drop.
    /// </summary>
    public float fallingApartDuration = 0.5f;
    private float fallingApartTimer = 0.0f;
    public bool isCloudLevel;
    public bool isDarkLevel;
    /// <summary>
    /// Minimum and maximum seconds between lightning strikes.
    /// </summary>
    private float[] stormDurations = new float[2] { 2.0f, 4.0f };
    /// <summary>
    /// Minimum and maximum seconds for each flash or dark phase within one strike.
    /// </summary>
    private float[] lightningDuration = new float[2] { 0.032f, 0.166f };
    [SerializeField] private float stormTimer;

    [Header("Colours")]
    public Color dustColor = new Color(0.412f, 0.400f, 0.365f);
    public Color waterColor = new Color(0.289f, 0.908f, 0.984f);
    public Color movingPlatformColor = new Color(0.688f, 0.598f, 0.461f);
    public Color slidingColor = new Color(0.7176f, 0.9215f, 0.8862f);
    public Color cloudColor = new Color(0.805f, 0.949f, 0.7876f);

    [Header("Disguises")]
    public Player.DisguiseType[] availableDisguiseTypes = new Player.DisguiseType[0];
    public List<GameObject> hideAndSeekPropRoots = new List<GameObject>();

    [Header("Audio")] 
    [FMODUnity.EventRef] public string ambientSound = "event:/atmos/mountains";
    public FMOD.Studio.EventInstance ambientSoundInstance;

    public bool includeTeleportalsInPathfinding = true;

    // Save original render settings for restoration on scene destroy
    // (prevents dark lighting bleeding into non-dark levels)
    private Color savedAmbientLight;
    private Color savedFogColor;
    private Color savedGlobalTint;
    private bool savedGlobalTintKeyword;
    private bool renderSettingsSaved;

    public virtual void Init(int spawnPointOffset)
    {
        // Save original render settings before any dark-level modifications
        savedAmbientLight = RenderSettings.ambientLight;
        savedFogColor = RenderSettings.fogColor;
        savedGlobalTint = Shader.GetGlobalColor("_GlobalTint");
        savedGlobalTintKeyword = Shader.IsKeywordEnabled("GlobalTint_ON");
        renderSettingsSaved = true;

        // Spawns are shuffled only with more than two players and when neither team match nor
        // tie-breaker is on.
        if (GameManager.Instance.players.Count > 2 && !SettingsManager.Instance.teamMatch && !SettingsManager.Instance.tieBreaker)
        {
            ShuffleSpawnPoints(playerSpawnPoints);
        }

        // allMeshes and obstacleLayer must exist before GetAllCorners reads them; clearing the
        // flag afterwards discards any earlier dirty mark.
        GetAllMeshes();
        GetAllCorners();
        cornersDirty = false;
        // Also fills allFallingFloors, which the next condition needs.
        GetAllSwitchesAndMovingObstacles();
        GetAllFoliagePatches();

        if (isFallingApart && allFallingFloors.Length > 0 && SettingsManager.Instance.matchType != SettingsManager.MatchType.GoldenDisc && !SettingsManager.Instance.PlayersHaveLives)
        {
            // Each axis ranges over plus or minus 0.4 of the box's full size, measured from the
            // world origin; for a 20 by 10 box, x lies in -8 to 8 and y in -4 to 4.
            Vector2 finalPoint = new Vector2(UnityEngine.Random.Range(-box.size.x, box.size.x) * 0.4f,
                                             UnityEngine.Random.Range(-box.size.y, box.size.y) * 0.4f);

            fallingFloorPlaylist.AddRange(allFallingFloors);
            fallingFloorPlaylist.Sort((FallingFloor a, FallingFloor b) => Vector2.Distance(finalPoint, a.transform.position).CompareTo(Vector2.Distance(finalPoint, b.transform.position)));
            // The first drop waits one full duration.
            fallingApartTimer = fallingApartDuration;
        }

        if (isDarkLevel)
        {
            // Dark levels start with global tint enabled.
            Shader.EnableKeyword("GlobalTint_ON");

            // Night is kept only on the 10 percent roll, and never for GoldenDisc or HideAndSeek,
            // before match index 6, or with more than four players.
            if (Chance.PercentageTrue(90.0f) || SettingsManager.Instance.matchType == SettingsManager.MatchType.GoldenDisc || SettingsManager.Instance.matchType == SettingsManager.MatchType.HideAndSeek || LevelManager.Instance.matchIndex < 6 || GameManager.Instance.players.Count > 4)
            {
                SetAmbientLight();
                // Clearing the flag stops Update from scheduling lightning for this level.
                isDarkLevel = false;
                if (lightingRigDay != null)
                {
                    lightingRigDay.SetActive(true);
                }
                if (lightingRigNight != null)
                {
                    lightingRigNight.SetActive(false);
                }

                if (!string.IsNullOrEmpty(ambientSound))
                {
                    ambientSoundInstance = AudioManager.Instance.PlayLooping(ambientSound, transform);
                }
            }
            else
            {
                SetAmbientDark();
                if (lightingRigDay != null)
                {
                    lightingRigDay.SetActive(false);
                }
                if (lightingRigNight != null)
                {
                    lightingRigNight.SetActive(true);
                }
                // The first strike comes 2 to 4 seconds after Init.
                stormTimer = UnityEngine.Random.Range(stormDurations[0], stormDurations[1]);

                if (!string.IsNullOrEmpty(ambientSound))
                {
                    // The night ambience replaces ambientSound, but it still plays only when
                    // ambientSound is non-empty.
                    ambientSoundInstance = AudioManager.Instance.PlayLooping("event:/atmos/night", transform);
                }
            }
        }
        else
        {
            Shader.DisableKeyword("GlobalTint_ON");
            SetAmbientLight();

            if (!string.IsNullOrEmpty(ambientSound))
            {
                ambientSoundInstance = AudioManager.Instance.PlayLooping(ambientSound, transform);
            }
        }

        if (SettingsManager.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
        {
            for (int rootIndex = 0; rootIndex < hideAndSeekPropRoots.Count; rootIndex++)
            {
                // With bots present, only the first root is activated, and the remaining roots
                // keep whatever state they already had.
                if (SettingsManager.Instance.numBots > 0 && rootIndex > 0)
                {
                    // Just 1 disguise root when bots are playing
                    break;
                }
                hideAndSeekPropRoots[rootIndex].SetActive(true);
            }

            // Limit the number of active decoys that are in bounds and not over hazards
            allInteractiveObstacles = GetComponentsInChildren<InteractiveObstacle>().ToList();
            List<InteractiveObstacle> decoys = allInteractiveObstacles.Where(x => x.disguiseType != Player.DisguiseType.None && x.includedInHideAndSeekPool).ToList();
            // Shuffling makes the set of decoys that survive the cap below random.
            Chance.Shuffle<InteractiveObstacle>(decoys);
            int decoysRemoved = 0;
            // Iterating backwards keeps RemoveAt from skipping the element that shifts into the
            // freed slot.
            for (int i = decoys.Count - 1; i >= 0; i--)
            {
                if (!IsInBounds(decoys[i].transform.position) || LevelManager.Instance.IsPositionOverHazard(decoys[i].transform.position, 0.5f))
                {
                    decoys.RemoveAt(i);
                    decoysRemoved++;
                }
            }

            // Keeps the first 18 plus player count plus 0 or 1 decoys; with 4 players, 22 or 23
            // stay active and the rest are deactivated. Decoys removed above are left as they are.
            for (int i = 18 + GameManager.Instance.players.Count + UnityEngine.Random.Range(0, 2); i < decoys.Count; i++)
            {
                decoys[i].gameObject.SetActive(false);
            }

            if (SettingsManager.Instance.numBots > 0)
            {
                // Rescanned so bot pathfinding sees the props that were just activated and
                // deactivated.
                LevelManager.Instance.RescanPathfindingGraph();
            }
        }
        else
        {
            foreach (GameObject root in hideAndSeekPropRoots)
            {
                root.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Converts the point into the box's local space, so the box's rotation and scale are
    /// respected, then removes the collider offset. The comparison is strict: for a 10 by 6 box, x
    /// of 4.9 is inside but x of 5 is outside.
    /// </summary>
    private bool IsInBounds(Vector2 point)
    {
        if (box == null)
            return true;

        point = (Vector2)box.transform.InverseTransformPoint(point) - box.offset;

        float halfX = box.size.x * 0.5f;
        float halfY = box.size.y * 0.5f;

        return point.x < halfX && point.x > -halfX && point.y < halfY && point.y > -halfY;
    }

    private void Update()
    {
        if (GameManager.Instance.gameState == GameManager.GameState.Playing)
        {
            // Floors stop dropping once six or fewer remain, so the last six never fall. Drops
            // also need OpponentsLeftStandingNow(true) to exceed one.
            if (SettingsManager.Instance.matchType != SettingsManager.MatchType.GoldenDisc &&
                SettingsManager.Instance.matchType != SettingsManager.MatchType.KingOfTheHill &&
                isFallingApart && fallingFloorPlaylist.Count > 6 &&
                GameManager.Instance.OpponentsLeftStandingNow(true) > 1)
            {
                if (fallingApartTimer > 0.0f)
                    fallingApartTimer -= Time.deltaTime;
                else
                {
                    // Jitters the next interval between 0.9 and 1.111 times the base; with 0.5
                    // that gives 0.45 to about 0.556 seconds.
                    fallingApartTimer = fallingApartDuration * UnityEngine.Random.Range(0.9f, 1.111f);
                    // The last entry is the floor farthest from the target point.
                    int floorIndex = fallingFloorPlaylist.Count - 1;
                    fallingFloorPlaylist[floorIndex].StartFalling();
                    fallingFloorPlaylist.RemoveAt(floorIndex);
                }
            }

            // Once cleared, falling apart stays off for the rest of this level's life.
            if (isFallingApart && GameManager.Instance.OpponentsLeftStandingNow(true) <= 1)
            {
                // Last surviving player: stop dropping more floors.
                isFallingApart = false;
            }

            if (isDarkLevel)
            {
                stormTimer -= Time.deltaTime;

                if (stormTimer <= 0.0f)
                {
                    stormTimer = UnityEngine.Random.Range(stormDurations[0], stormDurations[1]);
                    // A strike lasts at most about 0.83 seconds (five phases of up to 0.166),
                    // which is shorter than the 2-second minimum gap, so strikes do not overlap.
                    StartCoroutine(LightningStrike());
                }
            }
        }

        // Checked in every state, not only Playing, so returning to Initialising stops the
        // ambience.
        if (GameManager.Instance.gameState == GameManager.GameState.Initialising && ambientSoundInstance.isValid())
        {
            AudioManager.Instance.StopLooping(ambientSoundInstance, true);
        }
    }

    /// <summary>
    /// Only sets a flag; the corners are rebuilt later by EnsureCornersUpToDate or FixedUpdate.
    /// </summary>
    public void MarkObstaclesDirty()
    {
        cornersDirty = true;
    }

    /// <summary>
    /// Callers that read allCorners after obstacles change should call this first; it does nothing
    /// when the flag is clear.
    /// </summary>
    public void EnsureCornersUpToDate()
    {
        if (!cornersDirty)
        {
            return;
        }

        GetAllCorners();
        cornersDirty = false;
    }

    private void FixedUpdate()
    {
        // The automatic rebuild runs only while explosives are active; otherwise the corners wait
        // for an explicit EnsureCornersUpToDate.
        if (cornersDirty && GameManager.Instance.activeExplosives.Count > 0)
        {
            EnsureCornersUpToDate();
        }
    }

    private void GetAllMeshes()
    {
        // Snapshot taken once, and it skips objects that are inactive at that moment, so their
        // colliders never contribute corners.
        allMeshes = GetComponentsInChildren<BoxCollider2D>();
        obstacleLayer = LayerMask.NameToLayer("Obstacle");
    }

    private void GetAllCorners()
    {
        allCorners.Clear();

        for (int i = 0; i < allMeshes.Length; i++)
        {
            // Disabled colliders drop out of allCorners on the next rebuild.
            if (allMeshes[i].gameObject.layer == obstacleLayer && allMeshes[i].isActiveAndEnabled)
            {
                Transform meshTransform = allMeshes[i].transform;
                // Corners are centred on the transform's origin.
                Vector3 meshPosition = meshTransform.TransformPoint(0.0f, 0.0f, 0.0f);
                meshPosition = new Vector3(meshPosition.x, meshPosition.y, 0.0f);
                // Half extents use localScale only; a size of (2, 1) at scale (3, 2) gives half
                // extents (3, 1).
                Vector2 meshScale = new Vector2(allMeshes[i].size.x * meshTransform.localScale.x * 0.5f, allMeshes[i].size.y * meshTransform.localScale.y * 0.5f);

                float angle = meshTransform.eulerAngles.z;

                Vector3 cornerA = new Vector3(-meshScale.x, -meshScale.y);
                Vector3 cornerB = new Vector3(-meshScale.x, meshScale.y);
                Vector3 cornerC = new Vector3(meshScale.x, -meshScale.y);
                Vector3 cornerD = new Vector3(meshScale.x, meshScale.y);

                // Unrotated boxes skip the quaternion multiply.
                if (angle != 0.0f)
                {
                    Quaternion rotation = Quaternion.Euler(0.0f, 0.0f, angle);
                    cornerA = rotation * cornerA;
                    cornerB = rotation * cornerB;
                    cornerC = rotation * cornerC;
                    cornerD = rotation * cornerD;
                }

                allCorners.Add(meshPosition + cornerA);
                allCorners.Add(meshPosition + cornerB);
                allCorners.Add(meshPosition + cornerC);
                allCorners.Add(meshPosition + cornerD);
            }
        }
    }

    private void GetAllSwitchesAndMovingObstacles()
    {
        // Each array is filled once in Init and leaves out components on inactive objects.
        allSwitches = GetComponentsInChildren<Switch>();
        allMovingObstacles = GetComponentsInChildren<MovingObstacle>();
        allMovingFloors = GetComponentsInChildren<MovingFloor>();
        allTeleportals = GetComponentsInChildren<Teleportal>();
        allManholes = GetComponentsInChildren<Manhole>();
        allFallingFloors = GetComponentsInChildren<FallingFloor>();
        allInteractiveObstacles = GetComponentsInChildren<InteractiveObstacle>().ToList();
        allCameraMagnets = GetComponentsInChildren<CameraMagnet>();
    }

    private void GetAllFoliagePatches()
    {
        allFoliagePatches = GetComponentsInChildren<FoliagePatch>();

        // All patches share one array of the players present at Init.
        Transform[] influencers = new Transform[GameManager.Instance.players.Count];
        for (int i = 0; i < influencers.Length; i++)
        {
            influencers[i] = GameManager.Instance.players[i].transform;
        }

        for (int i = 0; i < allFoliagePatches.Length; i++)
        {
            allFoliagePatches[i].SetInfluencers(influencers);
        }
    }

    /// <summary>
    /// Performs a Fisher-Yates shuffle over the first players.Count entries and needs at least that
    /// many spawn points. Each slot i swaps with a random index from i up to count minus 1, and
    /// later entries stay in place.
    /// </summary>
    private void ShuffleSpawnPoints(List<Transform> spawnPoints)
    {
        for (int i = 0; i < GameManager.Instance.players.Count; i++)
        {
            Transform tmp = spawnPoints[i];
            int r = UnityEngine.Random.Range(i, GameManager.Instance.players.Count);
            spawnPoints[i] = spawnPoints[r];
            spawnPoints[r] = tmp;
        }
    }

    private void SetAmbientDark()
    {
        RenderSettings.ambientLight = new Color(0.7f, 0.7f, 0.75f);
        Shader.SetGlobalColor("_GlobalTint", globalTintColorDark);
        RenderSettings.fogColor = new Color(0.85f, 0.875f, 1.0f);
        // Also starts rain on the 3D camera, which SetAmbientLight turns off.
        Singleton<Camera3D>.Instance.TurnOnRain();
    }

    private void LightningOn(float duration)
    {
        Shader.SetGlobalColor("_GlobalTint", globalTintColorFlash);

        for (int i = 0; i < GameManager.Instance.players.Count; i++)
        {
            // Each player is lit for the same length as this flash phase.
            GameManager.Instance.players[i].Illuminate(duration);
        }
    }

    private void LightningOff()
    {
        Shader.SetGlobalColor("_GlobalTint", globalTintColorDark);
    }

    private void SetAmbientLight()
    {
        RenderSettings.ambientLight = new Color(0.77f, 0.77f, 0.77f);
        Shader.SetGlobalColor("_GlobalTint", globalTintColorLight);
        RenderSettings.fogColor = fogColor;
        Singleton<Camera3D>.Instance.TurnOffRain();
    }

    /// <summary>
    /// Plays three flashes separated by two dark gaps, each phase drawing a fresh 0.032 to 0.166
    /// second length, and ends on the dark tint.
    /// </summary>
    private IEnumerator LightningStrike()
    {
        AudioManager.Instance.PlayOneShot("event:/environment/lightning");
        float duration = UnityEngine.Random.Range(lightningDuration[0], lightningDuration[1]);
        LightningOn(duration);
        yield return new WaitForSeconds(duration);
        duration = UnityEngine.Random.Range(lightningDuration[0], lightningDuration[1]);
        LightningOff();
        yield return new WaitForSeconds(duration);
        duration = UnityEngine.Random.Range(lightningDuration[0], lightningDuration[1]);
        LightningOn(duration);
        yield return new WaitForSeconds(duration);
        duration = UnityEngine.Random.Range(lightningDuration[0], lightningDuration[1]);
        LightningOff();
        yield return new WaitForSeconds(duration);
        duration = UnityEngine.Random.Range(lightningDuration[0], lightningDuration[1]);
        LightningOn(duration);
        yield return new WaitForSeconds(duration);
        LightningOff();
    }

    /// <summary>
    /// Returns None when no active disguise lies within maxRadius in 3D distance. A distance equal
    /// to maxRadius counts, and on ties the later obstacle in the list wins. Decoys deactivated in
    /// Init are excluded by the activeSelf check.
    /// </summary>
    public Player.DisguiseType GetNearestDisguse(Vector3 pos, float maxRadius)
    {
        float minDist = maxRadius;
        Player.DisguiseType disguiseType = Player.DisguiseType.None;

        for (int i = 0; i < allInteractiveObstacles.Count; i++)
        {
            if ((allInteractiveObstacles[i].disguiseType != Player.DisguiseType.None)
                && allInteractiveObstacles[i].gameObject.activeSelf)
            {
                float dist = (allInteractiveObstacles[i].transform.position - pos).magnitude;
                if (dist <= minDist)
                {
                    minDist = dist;
                    disguiseType = allInteractiveObstacles[i].disguiseType;
                }
            }
        }

        return disguiseType;
    }

    /// <summary>
    /// A coin flip picks one expression for every ExpressiveObstacle: panic maps to aggressive and
    /// happy maps to content.
    /// </summary>
    public void MakeStatuesReactToKill()
    {
        FacialExpression reaction = FacialExpression.shocked;
        if (Chance.PercentageTrue(50.0f))
        {
            reaction = FacialExpression.panic;
        }
        else
        {
            reaction = FacialExpression.happy;
        }

        for (int i = 0; i < allInteractiveObstacles.Count; i++)
        {
            if (allInteractiveObstacles[i] is ExpressiveObstacle)
            {
                (allInteractiveObstacles[i] as ExpressiveObstacle).ReactToKill(reaction == FacialExpression.happy ? ExpressiveObstacle.FacialExpression.content : ExpressiveObstacle.FacialExpression.aggressive);
            }
        }
    }

    /// <summary>
    /// Only obstacles flagged randomizedStart recompute their paths.
    /// </summary>
    public void RescanRandomizedMovingObstacles()
    {
        for (int i = 0; i < allMovingObstacles.Length; i++)
        {
            if (allMovingObstacles[i].randomizedStart)
            {
                allMovingObstacles[i].UpdatePaths();
            }
        }
    }

    /// <summary>
    /// Draws editor gizmo spheres and skips null entries.
    /// </summary>
    private void DrawSpawnPoints(List<Transform> spawnPoints, Color color, float radius)
    {
        for (int i = 0; i < spawnPoints.Count; i++)
        {
            if (spawnPoints[i] != null)
            {
                Gizmos.color = color;
                Gizmos.DrawWireSphere(spawnPoints[i].position, radius);
            }
        }
    }

    public void OnDisable()
    {
        // The AudioManager null check covers teardown, when the manager may already be gone.
        if (ambientSoundInstance.isValid() && AudioManager.Instance != null)
        {
            AudioManager.Instance.StopLooping(ambientSoundInstance, true);
        }
    }

    private void OnDestroy()
    {
        // Restore render settings so subsequent levels (e.g. mountains
        // after a dark level) are not polluted by night lighting.
        if (!renderSettingsSaved) return;

        // The guard above skips restoring when Init never ran, which would otherwise write default
        // zeroed colours.
        RenderSettings.ambientLight = savedAmbientLight;
        RenderSettings.fogColor = savedFogColor;
        Shader.SetGlobalColor("_GlobalTint", savedGlobalTint);
        // The keyword state is restored as well because Init may have switched it either way.
        if (savedGlobalTintKeyword) Shader.EnableKeyword("GlobalTint_ON");
        else Shader.DisableKeyword("GlobalTint_ON");
    }

}

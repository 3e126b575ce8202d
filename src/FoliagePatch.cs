/*
 * Builds one combined mesh of foliage tiles on a grid, then bends the tiles near moving
 * influencers by writing per-vertex colours that the material can read. GeneratePatch lays out the
 * tiles flagged in activePoints, groups them into square clusters and records each tile's vertex
 * indices. SetInfluencers must be called before Update does anything. Each frame, Update clears
 * the cluster flags, UpdateInfluencers flags the clusters that hold an in-bounds influencer, and
 * UpdateCells raises or lowers each affected cell's activation and writes its colour into
 * colors32, which is then pushed to the mesh. numActiveCells counts the cells still above zero, so
 * idle frames can be skipped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public class FoliagePatch : MonoBehaviour
{

    [Header("Grid Settings")]
    [SerializeField] private Mesh tileMeshPrefab;
    /// <summary>
    /// Multiplies every tile vertex before the vertex is moved to its cell centre.
    /// </summary>
    [SerializeField] private float meshScale = 0.5f;

    public int xTileCount = 5;
    public int yTileCount = 5;
    public float xSpacing = 1f;
    public float ySpacing = 1f;
    /// <summary>
    /// Added to the x position of every tile in an odd y row, which shifts alternate rows sideways.
    /// </summary>
    public float yOffset = 0.5f;

    [Header("UV Settings")]
    [SerializeField] private float vOffset = 0.5f;
    [SerializeField] private float xTextureTiles = 4;
    [SerializeField] private float yTextureTiles = 4;

    /// <summary>
    /// Seeds the System.Random used for UV offsets, so regenerating with the same seed gives the
    /// same texture layout.
    /// </summary>
    [SerializeField] private int randomSeed;

    [Header("Influencers")]
    [SerializeField] private float effectDistance = 1.5f;
    /// <summary>
    /// Both speeds are per-frame displacements, because velocity is a position change between
    /// frames. They are squared in Awake and compared against sqrSpeed.
    /// </summary>
    [SerializeField] private float influenceMinSpeed = 0.005f;
    [SerializeField] private float influenceMaxSpeed = 2f;

    [Header("Movement")]
    [SerializeField] private float activationIncreaseRate = 6f;
    /// <summary>
    /// Activation falls by this much per second once a cell is no longer pushed. From 1, a cell
    /// takes 1 / 1.25 = 0.8 seconds to settle.
    /// </summary>
    [SerializeField] private float activationDecreaseRate = 1.25f;
    /// <summary>
    /// Frequency of the cosine that wobbles a settling cell's colour in CalculateBounce.
    /// </summary>
    [SerializeField] private float cellBounciness = 14f;

    private Vector3 vec3zero;
    private Vector3 vec3one;

    private MeshFilter meshFilter;
    private MeshRenderer meshRenderer;

    private Transform trans;

    [System.Serializable]
    public struct GridCell
    {
        public Vector3 center;
        public bool active;
    }

    /// <summary>
    /// Holds one flag per grid slot, in the order index = x * yTileCount + y that GeneratePatch
    /// uses. Slots flagged false get no tile.
    /// </summary>
    [SerializeField, HideInInspector] private bool[] activePoints;
    /// <summary>
    /// Kept in step with activePoints by SetActivePoints and ToggleActivePoint.
    /// </summary>
    int activePointCount;

    [System.Serializable]
    public struct FoliageCell
    {
        /// <summary>
        /// Index into activatedClusters; a cell is only updated in frames where its cluster
        /// contains an influencer, or while it is still settling.
        /// </summary>
        public int cluster;
        public Vector3 center;
        public Vector3 worldPos;
        public Vector3 pushDirection;
        public Vector3 prevPushDirection;
        public Vector3 pushIntensity;
        /// <summary>
        /// The push direction remapped into the 0..1 colour range, scaled by the bounce while the
        /// cell settles.
        /// </summary>
        public Vector3 displaceVector;
        public Color32 displaceVectorColor32;
        public float pushStrength;
        /// <summary>
        /// Stays within 0..1. It rises while the cell is pushed, falls while it is not, and becomes
        /// the alpha of the vertex colour.
        /// </summary>
        public float activation;
        /// <summary>
        /// Indices into colors32 for this tile's vertices, a contiguous run that starts where the
        /// tile was appended.
        /// </summary>
        public int[] vertIndices;

        public bool onFire;
        public float burnTimer;
    }
    [HideInInspector] private FoliageCell[] cells;
    /// <summary>
    /// Holds one colour per mesh vertex. UpdateVertexColor writes into it, and Update assigns the
    /// whole array to the mesh every frame.
    /// </summary>
    [HideInInspector] private Color32[] colors32;

    /// <summary>
    /// Raised when a cell starts rising from zero activation and lowered when it settles back to
    /// zero.
    /// </summary>
    int numActiveCells = 0;

    public struct Influencer
    {
        public Transform transform;
        public Vector3 position;
        public Vector3 patchRelativePos;
        public Vector3 velocity;
        public float sqrSpeed;
        /// <summary>
        /// sqrSpeed / influenceMaxSpeedSqr, clamped to 0..1. E.g. a squared speed of 1 against a
        /// maximum of 2 (squared 4) gives 0.25.
        /// </summary>
        public float speedRatio;
        public Vector3 prevPos;

    }

    Influencer[] influencers;

    private float groundHeight;
    private bool rootMoved = false;
    private Vector3 rootPos;
    private Vector3 prevRootPos;

    // Bounds overall grid
    Bounds totalGridBounds;
    /// <summary>
    /// Extra margin added on every side of the grid, beyond half a cell spacing.
    /// </summary>
    const float totalBoundsPadding = 0.5f;

    /// <summary>
    /// Each cluster is this many grid slots on a side; the last row and column of clusters may be
    /// partial.
    /// </summary>
    int clusterSize = 6;

    int clusterTotalX;
    int clusterTotalY;

    /// <summary>
    /// Holds one flag per cluster. Update clears these flags every frame and UpdateInfluencers sets
    /// them.
    /// </summary>
    bool[] activatedClusters;

    Bounds[] clusterBounds;
    /// <summary>
    /// Added to each cluster's bounds size, so neighbouring cluster bounds overlap by this amount.
    /// </summary>
    const float clusterBoundsPadding = 1f;

    /// <summary>
    /// True when any influencer was inside totalGridBounds this frame; UpdateCells uses it to skip
    /// work.
    /// </summary>
    bool anyInfluencerInBounds;

    List<Transform> burnTargets = new List<Transform>();
    List<Transform> cutTargets = new List<Transform>();

    private void Awake()
    {
        // GeneratePatch runs with the serialized activePoints, which must already hold one entry
        // per grid slot.
        GeneratePatch();
        // These values are squared once here, so the per-cell checks avoid square roots.
        effectDistanceSqr = effectDistance * effectDistance;
        influenceMaxSpeedSqr = influenceMaxSpeed * influenceMaxSpeed;
        influenceMinSpeedSqr = influenceMinSpeed * influenceMinSpeed;
    }

    private void Update()
    {

        // Nothing moves until SetInfluencers has supplied at least one transform.
        if (influencers == null || influencers.Length == 0)
            return;

        rootPos = trans.position;
        // The patch works in a flat plane at groundHeight, and influencers are moved onto the same
        // plane before the bounds tests.
        rootPos.z = groundHeight;

        if (rootPos != prevRootPos)
        {
            rootMoved = true;
            prevRootPos = rootPos;
            // The bounds and every cell follow the patch, so influencers are found where it is now.
            CalculateClusterBounds();
            CalculateTotalBounds();
            for (int c = 0; c < cells.Length; c++)
                cells[c].worldPos = rootPos + cells[c].center;
        }
        else
        {
            rootMoved = false;
        }

        // Cluster flags are rebuilt from scratch each frame, so a cluster stays flagged only while
        // an influencer is inside it.
        for (int i = 0; i < activatedClusters.Length; i++)
        {
            activatedClusters[i] = false;
        }

        UpdateInfluencers();

        UpdateCells();

        // Do this every frame rather than one cell at a time
        meshFilter.mesh.colors32 = colors32;
    }

    private void UpdateInfluencers()
    {
        anyInfluencerInBounds = false;

        for (int i = 0; i < influencers.Length; i++)
        {
            influencers[i].position = influencers[i].transform.position;
            // The bounds have no depth, so the influencer's z is set to the patch plane; otherwise
            // Contains would reject it.
            influencers[i].position.z = rootPos.z;

            if (totalGridBounds.Contains(influencers[i].position))
            {

                influencers[i].patchRelativePos = influencers[i].position - rootPos;
                // prevPos advances only while the influencer is inside the grid bounds, so
                // velocity spans the time since it was last inside.
                influencers[i].velocity = influencers[i].position - influencers[i].prevPos;
                influencers[i].prevPos = influencers[i].position;
                // Only x and y count toward speed.
                influencers[i].sqrSpeed = Get2DSquareDistance(influencers[i].velocity.x, influencers[i].velocity.y);
                influencers[i].speedRatio = Mathf.Clamp01(influencers[i].sqrSpeed / influenceMaxSpeedSqr);

                for (int j = 0; j < clusterBounds.Length; j++)
                {
                    // An influencer in overlapping padded bounds activates every one of them.
                    if (clusterBounds[j].Contains(influencers[i].position))
                    {
                        activatedClusters[j] = true;
                    }
                }

                anyInfluencerInBounds = true;
            }
        }
    }

    private void UpdateCells()
    {

        // With no influencer in bounds and no cell still settling, the whole pass is skipped.
        if (!anyInfluencerInBounds && numActiveCells <= 0)
        {
            numActiveCells = 0;
            return;
        }

        for (int c = 0; c < cells.Length; c++)
        {

            // Cells of inactive clusters are skipped once they have settled.
            if (!activatedClusters[cells[c].cluster] && cells[c].activation <= 0f)
                continue;

            // Slots without a tile keep cluster 0 and activation 0, so they reach only the else
            // branch, which leaves them unchanged.
            if (activePoints[c])
            {

                if (rootMoved)
                {
                    // If root hasn't moved this doesn't need to be recalculated
                    cells[c].worldPos = new Vector3(
                        cells[c].center.x + rootPos.x,
                        cells[c].center.y + rootPos.y,
                        cells[c].center.z + rootPos.z
                        );
                }

                Vector3 newPushDir = vec3zero;
                cells[c].pushStrength = 0;

                for (int j = 0; j < influencers.Length; j++)
                {
                    // Influencers moving less than influenceMinSpeed per frame push nothing.
                    if (influencers[j].sqrSpeed < influenceMinSpeedSqr)
                        continue;

                    Vector3 fromInfToCell = new Vector3(
                        cells[c].worldPos.x - influencers[j].position.x,
                        cells[c].worldPos.y - influencers[j].position.y,
                        cells[c].worldPos.z - influencers[j].position.z
                        );

                    float dist = Get2DSquareDistance(fromInfToCell.x, fromInfToCell.y);

                    if (dist > effectDistanceSqr)
                        continue;

                    // Falls linearly with squared distance. At distance 0.75 with effectDistance
                    // 1.5, 1 - 0.5625 / 2.25 = 0.75; at the edge of the range it is 0.
                    float distDot = 1f - Mathf.Clamp01(dist / effectDistanceSqr);

                    // We have to normalize this to be of the same magnitude as the speed dot
                    fromInfToCell.Normalize();
                    fromInfToCell.x *= distDot;
                    fromInfToCell.y *= distDot;
                    fromInfToCell.z *= distDot;

                    newPushDir = new Vector3(
                        newPushDir.x + fromInfToCell.x,
                        newPushDir.y + fromInfToCell.y,
                        newPushDir.z + fromInfToCell.z
                        );

                    // Adds the distance falloff times the speed ratio. With the numbers above and
                    // a speed ratio of 0.25, this adds 0.1875.
                    cells[c].pushStrength = cells[c].pushStrength + (distDot * influencers[j].speedRatio);

                }

                // Pushes from several influencers add up; the direction is kept within the colour
                // range.
                cells[c].pushDirection = Vector3.ClampMagnitude(newPushDir, 1f);
                cells[c].pushStrength = Mathf.Clamp01(cells[c].pushStrength);

                // A push of 0.0125 or less counts as none, so the cell settles instead.
                if (cells[c].pushStrength > 0.0125f)
                {
                    if (cells[c].activation < 1f)
                    {
                        // The direction is recorded only while activation is rising, so a settling
                        // cell uses the direction of the last push that raised it.
                        cells[c].prevPushDirection = cells[c].pushDirection;

                        if (cells[c].activation <= 0)
                        {
                            // Counted when the cell leaves zero, which matches the decrement when
                            // it returns to zero.
                            numActiveCells++;
                        }

                        // E.g. pushStrength 0.1875, deltaTime 0.016 and rate 6 add 0.016 * 0.8125
                        // * 6 = 0.078.
                        cells[c].activation += Time.deltaTime * (1f - cells[c].pushStrength) * activationIncreaseRate;

                        if (cells[c].activation >= 1f)
                        {
                            cells[c].activation = 1f;
                        }

                        UpdateVertexColor(c, false);
                    }

                    // A pushed cell skips the decay below. At full activation its colour is also
                    // left as it is.
                    continue;
                }

                if (cells[c].activation > 0)
                {
                    cells[c].activation -= Time.deltaTime * activationDecreaseRate;

                    if (cells[c].activation <= 0f)
                    {
                        cells[c].activation = 0f;
                        numActiveCells--;
                    }

                    UpdateVertexColor(c, true);
                } 

            }
            else
            {
                if (cells[c].activation > 0)
                {
                    cells[c].activation -= Time.deltaTime * activationDecreaseRate;

                    if (cells[c].activation <= 0f)
                    {
                        cells[c].activation = 0f;
                        numActiveCells--;
                    }

                    UpdateVertexColor(c, true);
                }
            }
        }
    }

    private void UpdateBurnTargets()
    {

    }

    private void UpdateCutTargets()
    {

    }

    /// <summary>
    /// Replaces the whole influencer list. Each new entry starts with zero velocity and speed, and
    /// prevPos is copied from that zero velocity.
    /// </summary>
    public void SetInfluencers(Transform[] _influencerTransforms)
    {
        int len = _influencerTransforms.Length;

        influencers = new Influencer[len];

        for (int i = 0; i < len; i++)
        {
            influencers[i] = new Influencer();
            influencers[i].transform = _influencerTransforms[i];
            influencers[i].velocity = Vector3.zero;
            influencers[i].sqrSpeed = 0f;
            influencers[i].prevPos = influencers[i].velocity;
        }
    }

    /// <summary>
    /// A moving cell shows its push direction, and a settling cell shows its last rising direction
    /// scaled by the bounce. The alpha carries activation, and the same colour is copied to every
    /// vertex of the tile.
    /// </summary>
    private void UpdateVertexColor(int _cellIndex, bool _resting)
    {
        if (_resting)
        {
            cells[_cellIndex].displaceVector = VectorToColorRange(cells[_cellIndex].prevPushDirection) * CalculateBounce(cells[_cellIndex].activation);
        }
        else
        {
            cells[_cellIndex].displaceVector = VectorToColorRange(cells[_cellIndex].pushDirection);
        }

        cells[_cellIndex].displaceVectorColor32 = ColorToColor32(cells[_cellIndex].displaceVector.x, cells[_cellIndex].displaceVector.y,
            cells[_cellIndex].displaceVector.z, cells[_cellIndex].activation);

        for (int i = 0; i < cells[_cellIndex].vertIndices.Length; i++)
        {
            colors32[cells[_cellIndex].vertIndices[i]] = cells[_cellIndex].displaceVectorColor32;
        }

    }

    private float CalculateBounce(float _activation)
    {
        // Ranges from 0.25 to 0.75. At activation 0, cos 0 gives 0.75; at 1 with bounciness 14,
        // cos 14 ≈ 0.137 gives about 0.53.
        return Mathf.Cos(_activation * cellBounciness) * 0.25f + 0.5f;
    }

    private Vector3 VectorToColorRange(Vector3 _vec)
    {
        // Maps -1..1 to 0..1 on each axis, e.g. (1, 0, 0) becomes (1, 0.5, 0.5).
        return (_vec + vec3one) * 0.5f;
    }

    private Color32 ColorToColor32(float _r, float _g, float _b, float _a)
    {
        // The casts truncate, so 0.5 becomes 127 rather than 128. Inputs are expected in 0..1.
        return new Color32((byte)(_r * 255), (byte)(_g * 255), (byte)(_b * 255), (byte)(_a * 255));
    }

    public void AddCutTarget(Transform _cutTarget)
    {
        // Scans for an existing entry, so each transform is held only once.
        bool exists = false;

        for (int i = 0; i < cutTargets.Count; i++)
        {
            if (cutTargets[i] != _cutTarget)
                continue;

            exists = true;
        }

        if (!exists)
        {
            cutTargets.Add(_cutTarget);
        }
    }

    public void ClearCutTarget(Transform _cutTarget)
    {
        // Removes the first match only; the duplicate check in AddCutTarget keeps at most one.
        for (int i = 0; i < cutTargets.Count; i++)
        {
            if (cutTargets[i] != _cutTarget)
                continue;

            cutTargets.Remove(_cutTarget);
            break;
        }
    }

    public void AddBurnTarget(Transform _burnTarget)
    {
        // Uses the same duplicate check as AddCutTarget, applied to the burn list.
        bool exists = false;

        for (int i = 0; i < burnTargets.Count; i++)
        {
            if (burnTargets[i] != _burnTarget)
                continue;

            exists = true;
        }

        if (!exists)
        {
            burnTargets.Add(_burnTarget);
        }
    }

    public void ClearBurnTarget(Transform _burnTarget)
    {
        for (int i = 0; i < burnTargets.Count; i++)
        {
            if (burnTargets[i] != _burnTarget)
                continue;

            burnTargets.Remove(_burnTarget);
            break;
        }
    }

    public void GeneratePatch(bool[]_activePoints = null)
    {

        // A supplied array replaces activePoints; otherwise the serialized one is used as it is.
        if (_activePoints != null)
        {
            SetActivePoints(_activePoints);
        }

        vec3one = Vector3.one;
        vec3zero = Vector3.zero;

        // Every cell is rebuilt at activation 0, so the active count restarts.
        numActiveCells = 0;

        if (trans == null)
            trans = transform;

        if (meshRenderer == null)
            meshRenderer = GetComponent<MeshRenderer>();

        if (meshFilter == null)
            meshFilter = GetComponent<MeshFilter>();

        rootPos = trans.position;
        rootPos.z = groundHeight;
        // Bounds and cells are built here for this position; Update rebuilds them once it changes.
        prevRootPos = rootPos;

        CalculateClusterBounds();

        // Sized from the cluster counts that CalculateClusterBounds has just set, so that call
        // must come first.
        activatedClusters = new bool[clusterTotalX * clusterTotalY];

        for (int i = 0; i < activatedClusters.Length; i++)
        {
            activatedClusters[i] = false;
        }

        // Mesh settings
        Mesh tempStaticMesh;
        int vertCount;
        List<Vector3> vertices;
        List<Vector2> uvs;
        List<int> triangles;
        List<Color32> colorList;

        // Prefab & index settings
        int index;
        System.Random rando;

        // Setting variables
        tempStaticMesh = new Mesh();
        vertCount = 0;
        vertices = new List<Vector3>();
        uvs = new List<Vector2>();
        triangles = new List<int>();
        colorList = new List<Color32>();

        // Prefab & index settings
        cells = new FoliageCell[xTileCount * yTileCount];
        index = 0;
        rando = new System.Random(randomSeed);

        for (int x = 0; x < xTileCount; x++)
        {
            for (int y = 0; y < yTileCount; y++)
            {

                // index still advances for skipped slots, which keeps it equal to x * yTileCount +
                // y.
                if (!activePoints[index])
                {
                    index++;
                    continue;
                }

                // Clusters are clusterSize cells a side, laid out row by row as in
                // CalculateClusterBounds.
                int clusterXCoord = x / clusterSize;
                int clusterYCoord = y / clusterSize;

                // E.g. on a 13 by 13 grid clusterTotalX is 3, so the cell at x 7, y 12 falls in
                // cluster 2 * 3 + 1 = 7.
                cells[index].cluster = clusterYCoord * clusterTotalX + clusterXCoord;

                // setting cell center
                cells[index].center = new Vector3(x * xSpacing, y * ySpacing, 0);

                if (y % 2 == 1)
                {
                    cells[index].center.x += yOffset;
                }

                // Initially setting cell world positions
                cells[index].worldPos = rootPos + cells[index].center;

                // Initial UV offsetting
                Vector2 uvOffset = new Vector2(
                    (x + rando.Next(0, 8)) / xTextureTiles,
                    (y + (rando.Next(0, 8) * 2)) / yTextureTiles);

                // Vertex settings
                cells[index].vertIndices = new int[tileMeshPrefab.vertices.Length];

                // apply offsets to verts, uvs, and triangles
                for (int i = 0; i < cells[index].vertIndices.Length; i++)
                {
                    Vector3 offsetVertex = tileMeshPrefab.vertices[i];

                    // Scale adjustment
                    offsetVertex *= meshScale;

                    // Vertices sit at their cell centre in the object's local space.
                    offsetVertex += cells[index].center;
                    vertices.Add(offsetVertex);

                    Vector2 offsetUV = tileMeshPrefab.uv[i];
                    offsetUV += uvOffset;

                    if (y % 2 == 1)
                    {
                        offsetUV.x += (vOffset / yTextureTiles);
                    }

                    uvs.Add(offsetUV);

                    Color32 newColor = new Color32(0, 0, 0, 0);

                    colorList.Add(newColor);

                    // Vertices are appended in order, so each tile's indices form a contiguous
                    // run.
                    cells[index].vertIndices[i] = vertCount;
                    vertCount++;

                }

                // Offsetting triangles
                for (int i = 0; i < tileMeshPrefab.triangles.Length; i++)
                {
                    // Each tile's triangle indices are shifted by the tile's first vertex index,
                    // so they point into the combined vertex list.
                    triangles.Add(tileMeshPrefab.triangles[i] + cells[index].vertIndices[0]);
                }

                cells[index].activation = 0f;

                index++;
            }
        }

        tempStaticMesh.vertices = vertices.ToArray();
        tempStaticMesh.uv = uvs.ToArray();
        tempStaticMesh.triangles = triangles.ToArray();
        // This same array is kept and rewritten on later frames.
        colors32 = colorList.ToArray();
        tempStaticMesh.colors32 = colors32;
        meshFilter.mesh = tempStaticMesh;

        CalculateTotalBounds();
    }

    public bool[] GetCurrentActivePoints()
    {
        // Returns the live array rather than a copy, so changes the caller makes affect the patch.
        if (activePoints == null || activePoints.Length == 0)
        {
            return null;
        }

        return activePoints;
    }

    public int GetClusterSize()
    {
        return clusterSize;
    }

    public void ToggleActivePoint(int _pointIndex)
    {
        // Flips one slot and keeps activePointCount in step. The mesh changes only on the next
        // GeneratePatch.
        activePoints[_pointIndex] = !activePoints[_pointIndex];

        if (activePoints[_pointIndex])
        {
            activePointCount++;
        }
        else
        {
            activePointCount--;
        }
    }

    public void SetActivePoints(bool[] _activePoints)
    {
        // Keeps the caller's array itself, then counts its true entries.
        activePoints = _activePoints;
        activePointCount = 0;
        for (int i = 0; i < activePoints.Length; i++)
        {
            if (!activePoints[i])
                continue;

            activePointCount++;
        }
    }

    public Bounds CalculateTotalBounds()
    {

        // The minimum x and y lie half a spacing plus the padding beyond the first slot centre.
        // Min and max share rootPos.z, so the bounds are flat.
        Vector3 min = new Vector3(transform.position.x - (xSpacing * .5f) - totalBoundsPadding,
            transform.position.y - (ySpacing * .5f) - totalBoundsPadding, rootPos.z);

        // The last grid slot's centre is taken as the far corner, whether or not it has a tile.
        Vector3 finalCellPos = rootPos + new Vector3((xTileCount - 1) * xSpacing + ((yTileCount - 1) % 2 == 1 ? yOffset : 0f),
            (yTileCount - 1) * ySpacing, 0f);

        Debug.Log("Finalcellpos " + finalCellPos);

        // E.g. for 5 by 5 tiles with spacing 1, the last slot is at (4, 4) from the root (row 4 is
        // even, so no offset), and the bounds run from -1 to 5 on each axis.
        Vector3 max = new Vector3(finalCellPos.x + (xSpacing * .5f) + totalBoundsPadding,
            finalCellPos.y + (ySpacing * .5f) + totalBoundsPadding, rootPos.z);

        totalGridBounds.SetMinMax(min, max);

        return totalGridBounds;
    }

    public Bounds[] CalculateClusterBounds()
    {

        float clusterSide = GetClusterSize();

        // Rounds up so partial clusters at the edge still get bounds. 5 tiles with a side of 6
        // give 1 cluster, and 13 tiles give 3.
        clusterTotalX = Mathf.CeilToInt(xTileCount / clusterSide);
        clusterTotalY = Mathf.CeilToInt(yTileCount / clusterSide);

        clusterBounds = new Bounds[clusterTotalX * clusterTotalY];

        Vector3 boundsPos = Vector3.zero;
        Vector3 boundsSize = new Vector3
             (
                clusterSide * xSpacing + clusterBoundsPadding,
                clusterSide * ySpacing + clusterBoundsPadding,
                0
             );

        int clusterIndex;
        int clusterXCoord;
        int clusterYCoord;

        for (int i = 0; i < clusterBounds.Length; i++)
        {
            clusterIndex = i;

            // Uses the same row-major order as the cluster index set in GeneratePatch. With 3
            // columns, index 7 is column 1, row 2.
            clusterXCoord = clusterIndex % clusterTotalX;

            clusterYCoord = Mathf.FloorToInt(clusterIndex / (float)clusterTotalX);

            // With spacing 1, cluster column 0 is centred at 2.5 and, with a size of 7, spans -1
            // to 6 around slot centres 0 to 5.
            boundsPos.x = rootPos.x +
                clusterXCoord * xSpacing * clusterSide
                + clusterSide * .5f
                - .5f;

            boundsPos.y = rootPos.y +
                clusterYCoord * ySpacing * clusterSide
                + clusterSide * .5f
                - .5f;

            boundsPos.z = rootPos.z;

            clusterBounds[clusterIndex] = new Bounds(boundsPos, boundsSize);

        }

        return clusterBounds;
    }

    // Shortcut for Get 2D Distance
    private float Get2DSquareDistance(float _x, float _y)
    {
        return (_x * _x) + (_y * _y);
    }

    /// <summary>
    /// Squared forms of effectDistance, influenceMinSpeed and influenceMaxSpeed, filled in Awake.
    /// </summary>
    float effectDistanceSqr;
    float influenceMinSpeedSqr;
    float influenceMaxSpeedSqr;

    string text;
    /// <summary>
    /// Draws the cluster and activation of the selected cells as labels. y is flipped because GUI
    /// coordinates start at the top of the screen while screen points start at the bottom.
    /// </summary>
    private void OnGUI()
    {
        GUI.color = Color.black;

        for (int i = 0; i < cells.Length; i++)
        {
            if (cells[i].cluster != 0 && cells[i].cluster != 9)
                continue;

            text = "CL: " + cells[i].cluster + 
                "\nAC: " + cells[i].activation.ToString("0.0");
            Vector3 pos = Camera.main.WorldToScreenPoint(cells[i].worldPos);

            GUI.Label(new Rect(pos.x, Screen.height - pos.y, 300, 50), text);
        }
    }

}

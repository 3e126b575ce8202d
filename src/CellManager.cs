using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The grid of fire and ice (slime) cells that fire and slime discs, burning actors and burning
/// plants leave on the floor. The level is cut into squares of cellSize centred on its multiples
/// (so a plant standing on the level's grid is in the middle of its cell); a moving floor carries
/// its own grid (MovingFloor.cellGrid), so cells on it ride along. Each cell remembers who lit it
/// (for kill credit) and goes out when its lifetime ends, or when something puts it out: a dash,
/// water, a moving obstacle, a floor sinking. Live fire cells are listed in GameManager.activeFires
/// for the bots to avoid.
/// </summary>
public class CellManager : Singleton<CellManager>
{
    public enum CellType
    {
        None,
        Fire,
        Ice
    }

    /// <summary>
    /// One square of a grid; None while empty.
    /// </summary>
    public class Cell
    {
        public CellType type;
        public Actor owner;
        public float lifetime;
        public GameObject visual;
        public MovingFloor floor;
        public Vector2Int coords;
    }

    public const float cellSize = 0.5f;

    [Header("Cells")]
    public GameObject fireCellPrefab;
    public GameObject iceCellPrefab;

    [Header("Effects")]
    public ParticleSystem leafBurstPFX;
    public ParticleSystem autumnLeafBurstPFX;
    public int leafBurstCount = 12;

    private readonly Dictionary<Vector2Int, Cell> levelCells = new Dictionary<Vector2Int, Cell>();
    private readonly List<Cell> activeCells = new List<Cell>();

    /// <summary>
    /// Lights a cell of the given type at position for lifetime seconds, credited to owner. With
    /// onlyWhereAllowed, nothing is placed where the level forbids it (off the floor, or on an
    /// extinguishing surface for fire). A lit cell of the same type is refreshed; a cell of the
    /// other type is replaced.
    /// </summary>
    public void RegisterCell(CellType type, Vector3 position, float lifetime, Actor owner, bool onlyWhereAllowed)
    {
        LevelManager levelManager = Singleton<LevelManager>.Instance;
        if (onlyWhereAllowed && !(type == CellType.Fire ? levelManager.CanFireSpawnAt(position) : levelManager.CanIceSpawnAt(position)))
        {
            return;
        }
        MovingFloor floor = GetMovingFloorAt(position);
        Vector2Int coords = ToCoords(floor, position);
        Cell cell = GetCell(floor, coords, true);
        if (cell == null)
        {
            return;
        }
        if (cell.type != type)
        {
            if (cell.type != CellType.None)
            {
                Extinguish(cell, false);
                cell = GetCell(floor, coords, true);
            }
            cell.type = type;
            GameObject prefab = type == CellType.Fire ? fireCellPrefab : iceCellPrefab;
            Transform parent = floor != null ? floor.transform : (levelManager.level != null ? levelManager.level.transform : null);
            cell.visual = prefab != null ? prefab.Spawn(parent, CellPosition(cell), Quaternion.identity) : null;
            if (type == CellType.Fire && cell.visual != null)
            {
                Singleton<GameManager>.Instance.activeFires.Add(cell.visual);
            }
            activeCells.Add(cell);
        }
        cell.owner = owner;
        cell.lifetime = Mathf.Max(cell.lifetime, lifetime);
    }

    public bool IsPositionTouchingCellType(Vector3 position, CellType type, bool includeNeighbours = false)
    {
        Actor owner;
        return IsPositionTouchingCellType(position, type, out owner, includeNeighbours);
    }

    /// <summary>
    /// True when the cell under position holds the type (or, with includeNeighbours, any of the
    /// eight around it, as a body wider than a point touches them); owner is whoever lit it.
    /// </summary>
    public bool IsPositionTouchingCellType(Vector3 position, CellType type, out Actor owner, bool includeNeighbours = false)
    {
        owner = null;
        if (activeCells.Count == 0)
        {
            return false;
        }
        MovingFloor floor = GetMovingFloorAt(position);
        Vector2Int coords = ToCoords(floor, position);
        int reach = includeNeighbours ? 1 : 0;
        for (int x = -reach; x <= reach; x++)
        {
            for (int y = -reach; y <= reach; y++)
            {
                Cell cell = GetCell(floor, coords + new Vector2Int(x, y), false);
                if (cell != null && cell.type == type)
                {
                    owner = cell.owner;
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Puts out the cells of the type within radius cells of position.
    /// </summary>
    public void ExtinguishCellsAt(Vector3 position, CellType type, bool playPFX, int radius)
    {
        if (activeCells.Count == 0)
        {
            return;
        }
        MovingFloor floor = GetMovingFloorAt(position);
        Vector2Int coords = ToCoords(floor, position);
        for (int i = activeCells.Count - 1; i >= 0; i--)
        {
            Cell cell = activeCells[i];
            if (cell.type == type && cell.floor == floor && Mathf.Abs(cell.coords.x - coords.x) <= radius && Mathf.Abs(cell.coords.y - coords.y) <= radius)
            {
                Extinguish(cell, playPFX);
            }
        }
    }

    /// <summary>
    /// Puts out every cell whose centre lies inside the collider (an obstacle rolling over them,
    /// a floor sinking under them).
    /// </summary>
    public void ExtinguishCellsTouchingCollider2D(Collider2D collider, bool playPFX = true)
    {
        for (int i = activeCells.Count - 1; i >= 0; i--)
        {
            if (collider.OverlapPoint(CellPosition(activeCells[i])))
            {
                Extinguish(activeCells[i], playPFX);
            }
        }
    }

    /// <summary>
    /// The crackle of a plant going up in flames.
    /// </summary>
    public void SetPlantOnFire()
    {
        Singleton<AudioManager>.Instance.PlayOneShot("event:/combat/fire_ignite");
    }

    public void PlayFirePFXAt(Vector3 position)
    {
        Singleton<ParticleManager>.Instance.PlayPFX(PFXType.FireBurst, position);
    }

    public void PlayLeafBurstPFXAt(Vector3 position, bool isAutumnPlant)
    {
        ParticleSystem pfx = isAutumnPlant ? autumnLeafBurstPFX : leafBurstPFX;
        if (pfx != null)
        {
            pfx.transform.position = position;
            pfx.Emit(leafBurstCount);
        }
    }

    private void Update()
    {
        for (int i = activeCells.Count - 1; i >= 0; i--)
        {
            Cell cell = activeCells[i];
            // A cell whose floor or visual went with an unloaded level goes with it.
            if ((!ReferenceEquals(cell.floor, null) && cell.floor == null) || (!ReferenceEquals(cell.visual, null) && cell.visual == null))
            {
                Extinguish(cell, false);
                continue;
            }
            cell.lifetime -= Time.deltaTime;
            if (cell.lifetime <= 0f)
            {
                Extinguish(cell, false);
            }
        }
    }

    private void Extinguish(Cell cell, bool playPFX)
    {
        if (playPFX && cell.type == CellType.Fire)
        {
            Singleton<ParticleManager>.Instance.PlayPFX(PFXType.SteamBurst, CellPosition(cell));
        }
        if (!ReferenceEquals(cell.visual, null))
        {
            Singleton<GameManager>.Instance.activeFires.Remove(cell.visual);
            if (cell.visual != null)
            {
                cell.visual.Recycle();
            }
        }
        cell.type = CellType.None;
        cell.owner = null;
        cell.lifetime = 0f;
        cell.visual = null;
        activeCells.Remove(cell);
        if (ReferenceEquals(cell.floor, null))
        {
            levelCells.Remove(cell.coords);
        }
    }

    /// <summary>
    /// The moving floor (with a cell grid) under position, if any.
    /// </summary>
    private MovingFloor GetMovingFloorAt(Vector2 position)
    {
        Collider2D floorCollider = Physics2D.OverlapPoint(position, Singleton<LevelManager>.Instance.floorLayers);
        if (floorCollider == null || !floorCollider.CompareTag("MovingFloor"))
        {
            return null;
        }
        MovingFloor floor = floorCollider.GetComponent<MovingFloor>();
        return floor != null && floor.cellGrid != null && floor.cellGrid.Length > 0 ? floor : null;
    }

    /// <summary>
    /// Grid coordinates of position: in the floor's own grid (centred on the floor and turning
    /// with it), or in the level grid.
    /// </summary>
    private Vector2Int ToCoords(MovingFloor floor, Vector2 position)
    {
        if (floor == null)
        {
            return new Vector2Int(Mathf.RoundToInt(position.x / cellSize), Mathf.RoundToInt(position.y / cellSize));
        }
        Vector2 local = Quaternion.Inverse(floor.transform.rotation) * (position - (Vector2)floor.transform.position);
        return new Vector2Int(Mathf.FloorToInt(local.x / cellSize + floor.cellGrid[0].Length * 0.5f), Mathf.FloorToInt(local.y / cellSize + floor.cellGrid.Length * 0.5f));
    }

    private Cell GetCell(MovingFloor floor, Vector2Int coords, bool create)
    {
        Cell cell;
        if (floor != null)
        {
            if (coords.y < 0 || coords.y >= floor.cellGrid.Length || coords.x < 0 || coords.x >= floor.cellGrid[coords.y].Length)
            {
                return null;
            }
            cell = floor.cellGrid[coords.y][coords.x];
            cell.floor = floor;
            cell.coords = coords;
            return cell;
        }
        if (!levelCells.TryGetValue(coords, out cell) && create)
        {
            cell = new Cell { coords = coords };
            levelCells[coords] = cell;
        }
        return cell;
    }

    private Vector3 CellPosition(Cell cell)
    {
        if (ReferenceEquals(cell.floor, null))
        {
            return new Vector3(cell.coords.x * cellSize, cell.coords.y * cellSize, 0f);
        }
        Vector3 local = new Vector3((cell.coords.x + 0.5f - cell.floor.cellGrid[0].Length * 0.5f) * cellSize, (cell.coords.y + 0.5f - cell.floor.cellGrid.Length * 0.5f) * cellSize, 0f);
        return cell.floor.transform.position + cell.floor.transform.rotation * local;
    }
}

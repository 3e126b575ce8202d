using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

namespace Start
{
    /// <summary>
    /// The level scenes and their LevelAssets: a plain arena with a switch, a door, plants and
    /// props; a workshop with the moving and failing floors, teleportals, manholes and water; a
    /// tutorial; and a dessert arena that needs a DLC pack. Floors are trigger boxes on the floor
    /// layers, walls solid boxes on "Obstacle"; anywhere without floor is a fall.
    /// </summary>
    public static class Levels
    {
        public static readonly Dictionary<string, Action> All = new Dictionary<string, Action>
        {
            { "Level_Arena", () => Arena("Level_Arena") },
            { "Level_Workshop", Workshop },
            { "Level_Tutorial", Tutorial },
            { "Level_Dessert", () => Arena("Level_Dessert") },
        };

        static readonly List<SettingsManager.MatchType> allModes = new List<SettingsManager.MatchType>
        {
            SettingsManager.MatchType.DeathMatch, SettingsManager.MatchType.GoldenDisc, SettingsManager.MatchType.HideAndSeek,
        };

        public static List<LevelAsset> Assets() => new List<LevelAsset>
        {
            Asset("Level_Arena", LevelAsset.Complexity.Simple, DownloadableContentID.None),
            Asset("Level_Workshop", LevelAsset.Complexity.Advanced, DownloadableContentID.None),
            Asset("Level_Tutorial", LevelAsset.Complexity.Tutorial, DownloadableContentID.None),
            Asset("Level_Dessert", LevelAsset.Complexity.Simple, DownloadableContentID.JustDessertsPack),
        };

        static LevelAsset Asset(string path, LevelAsset.Complexity complexity, DownloadableContentID dlc)
        {
            var asset = ScriptableObject.CreateInstance<LevelAsset>();
            asset.name = path;
            asset.path = path;
            asset.levelName = new LocalizedString { mTerm = path };
            asset.mapSprite = Build.Sprite(path);
            asset.complexity = complexity;
            asset.requiredDLC = dlc;
            asset.supportedMatchTypes = new List<SettingsManager.MatchType>(allModes);
            return asset;
        }

        // ---------------------------------------------------------------- levels

        static void Arena(string name)
        {
            var level = NewLevel(name, new Vector2(36f, 24f));
            var t = level.transform;
            Floor(t, Vector2.zero, new Vector2(36f, 24f));
            Walls(t, new Vector2(36f, 24f));
            Wall(t, new Vector2(-6f, 0f), new Vector2(2f, 6f));
            Wall(t, new Vector2(6f, 0f), new Vector2(2f, 6f));
            var door = Door(t, new Vector2(0f, 8f), new Vector2(6f, 1f));
            SwitchFor(t, new Vector2(0f, -10.5f), door);
            Plant(t, new Vector2(-12f, 7f));
            Plant(t, new Vector2(12f, -7f));
            Prop(t, new Vector2(-12f, -7f), Player.DisguiseType.Crate);
            Prop(t, new Vector2(12f, 7f), Player.DisguiseType.Crate);
            level.availableDisguiseTypes = new[] { Player.DisguiseType.Crate };
            GoldenTotem(t, new Vector2(0f, 0f));
        }

        static void Workshop()
        {
            var level = NewLevel("Level_Workshop", new Vector2(40f, 26f));
            var t = level.transform;
            // Two halves with a chasm of water between them; a moving floor, teleportals and
            // manholes cross it. The left half has a pit bridged by trap floors, the right half's
            // top rows are floors that fall when the level falls apart.
            Floor(t, new Vector2(-11f, 2.5f), new Vector2(18f, 21f));
            Floor(t, new Vector2(11f, -3f), new Vector2(18f, 20f));
            Walls(t, new Vector2(40f, 26f));
            var water = Build.Obj("Water", t).Layer("Water");
            Build.Box(water, new Vector2(4f, 26f), true);
            MovingFloor(t, new Vector2(0f, 8f), new Vector2(4f, 4f));
            Teleportals(t, new Vector2(-6f, -6f), new Vector2(6f, -6f));
            Manholes(t, new Vector2(-14f, 8f), new Vector2(14f, -8f));
            for (int x = -18; x < -2; x += 2)
                for (int y = -11; y <= -9; y += 2)
                    TrapFloor(t, new Vector2(x, y));
            for (int x = 3; x < 20; x += 2)
                for (int y = 8; y <= 12; y += 2)
                    FallingFloor(t, new Vector2(x, y));
            level.isFallingApart = true;
            Plant(t, new Vector2(-8f, 4f));
            GoldenTotem(t, new Vector2(-11f, 0f));
        }

        static void Tutorial()
        {
            var level = NewLevel("Level_Tutorial", new Vector2(28f, 20f));
            level.isTutorialLevel = true;
            var t = level.transform;
            Floor(t, Vector2.zero, new Vector2(28f, 20f));
            Walls(t, new Vector2(28f, 20f));
            SwitchFor(t, new Vector2(-8f, 8.5f), null).willCompleteTutorial = true;
            SwitchFor(t, new Vector2(8f, 8.5f), null).willCompleteTutorial = true;
        }

        // ---------------------------------------------------------------- parts

        static Level NewLevel(string name, Vector2 size)
        {
            var root = Build.Obj(name);
            var level = root.AddComponent<Level>();
            level.box = Build.Box(Build.Obj("Bounds", root.transform).Layer("Boundary"), size, true);
            level.pathfindingGraph = new TextAsset(GraphSettings(size));
            var spawns = Build.Obj("PlayerSpawnPoints", root.transform);
            for (int i = 0; i < 8; i++)
            {
                float angle = (i + 0.5f) * Mathf.PI / 4f;
                level.playerSpawnPoints.Add(Build.Obj("Spawn" + i, spawns.transform,
                    new Vector3(Mathf.Cos(angle) * size.x * 0.3f, Mathf.Sin(angle) * size.y * 0.3f, 0f)).transform);
            }
            var discs = Build.Obj("DiscSpawnPoints", root.transform);
            for (int i = 0; i < 4; i++)
            {
                float angle = (i + 0.5f) * Mathf.PI / 2f;
                level.discSpawnPoints.Add(Build.Obj("Disc" + i, discs.transform,
                    new Vector3(Mathf.Cos(angle) * size.x * 0.15f, Mathf.Sin(angle) * size.y * 0.15f, 0f)).transform);
            }
            return level;
        }

        /// <summary>The A* grid over the level box (the pathfinding stand-in's settings text).</summary>
        static string GraphSettings(Vector2 size) =>
            "{ \"graphs\": [ { \"type\": \"GridGraph\", \"name\": \"Level\", \"center\": [0,0,0], " +
            $"\"width\": {Mathf.CeilToInt(size.x)}, \"depth\": {Mathf.CeilToInt(size.y)}, \"nodeSize\": 1, " +
            "\"collisionDiameter\": 1, \"walkableLayers\": [\"Floor\",\"MovingFloor\",\"WetFloor\"], \"obstacleLayers\": [\"Obstacle\"] } ] }";

        static GameObject Block(string name, Transform parent, Vector2 position, Vector2 size, string layer, bool trigger, string material)
        {
            var go = Build.Obj(name, parent, position).Layer(layer);
            Build.Box(go, size, trigger);
            go.AddComponent<MeshFilter>();
            Build.Renderer<MeshRenderer>(go, material);
            return go;
        }

        static GameObject Floor(Transform parent, Vector2 position, Vector2 size, string layer = "Floor") =>
            Block("Floor", parent, position, size, layer, true, "m_floor");

        static GameObject Wall(Transform parent, Vector2 position, Vector2 size) =>
            Block("Wall", parent, position, size, "Obstacle", false, "m_wall");

        static void Walls(Transform parent, Vector2 size)
        {
            Wall(parent, new Vector2(0f, size.y / 2f + 0.5f), new Vector2(size.x + 2f, 1f));
            Wall(parent, new Vector2(0f, -size.y / 2f - 0.5f), new Vector2(size.x + 2f, 1f));
            Wall(parent, new Vector2(size.x / 2f + 0.5f, 0f), new Vector2(1f, size.y));
            Wall(parent, new Vector2(-size.x / 2f - 0.5f, 0f), new Vector2(1f, size.y));
        }

        static MovingDoor Door(Transform parent, Vector2 position, Vector2 size)
        {
            var door = Build.Add<MovingDoor>("Door", parent, position);
            door.doorRenderer = Wall(door.transform, Vector2.zero, size).GetComponent<MeshRenderer>();
            door.doorCollider = door.doorRenderer.GetComponent<Collider2D>();
            door.closedZ = 0f;
            door.openZ = 2f;
            door.canClose = true;
            door.isClosed = true;
            return door;
        }

        static Switch SwitchFor(Transform parent, Vector2 position, MovingDoor door)
        {
            var go = Build.Obj("Switch", parent, position).Tag("Switch").Layer("Switch");
            Build.Circle(go, 0.75f, true);
            go.AddComponent<Animator>();
            var lever = Build.Obj("Lever", Build.Obj("LeverSwitch", go.transform).transform);
            Build.Renderer<MeshRenderer>(lever, "m_lever").sharedMaterial.SetColor("_IllumColor", Color.white);
            var sw = go.AddComponent<Switch>();
            sw.movingDoors = door != null ? new[] { door } : new MovingDoor[0];
            sw.movingObstacles = new MovingObstacle[0];
            sw.movingFloors = new MovingFloorReactive[0];
            return sw;
        }

        static void Plant(Transform parent, Vector2 position)
        {
            var go = Build.Obj("Plant", parent, position).Tag("Plant").Layer("Plant");
            var plant = go.AddComponent<Plant>();
            plant.plantCollider = Build.Circle(go, 1.2f, true);
            plant.trunkTransform = Build.Obj("Trunk", go.transform).transform;
            plant.meshFilter = go.AddComponent<MeshFilter>();
            plant.meshRenderer = Build.Renderer<MeshRenderer>(go, "m_plant");
            plant.plantMeshes = new[] { new Mesh { name = "plant0" }, new Mesh { name = "plant1" }, new Mesh { name = "plant2" } };
        }

        static void Prop(Transform parent, Vector2 position, Player.DisguiseType disguise)
        {
            var go = Block("Crate", parent, position, new Vector2(1.5f, 1.5f), "Obstacle", false, "m_crate").Tag("InteractiveObstacle");
            var prop = go.AddComponent<InteractiveObstacle>();
            prop.disguiseType = disguise;
            prop.obstacleMaterial = InteractiveObstacle.ObstacleMaterial.Wood;
        }

        static void GoldenTotem(Transform parent, Vector2 position)
        {
            var totem = Build.Add<GoldenTotem>("GoldenTotem", parent, position);
            var fill = Build.Obj("Fill", totem.transform);
            Build.Renderer<MeshRenderer>(fill, "m_totemfill");
            totem.fillTransform = fill.transform;
            totem.winPFX = Build.Particles("WinPFX", totem.transform).gameObject;
            Build.Particles("WinDebris", totem.winPFX.transform);
            totem.fillPFX = Build.Particles("FillPFX", totem.transform, true);
        }

        static void MovingFloor(Transform parent, Vector2 position, Vector2 size)
        {
            var go = Block("MovingFloor", parent, position, size, "MovingFloor", true, "m_movingfloor").Tag("MovingFloor");
            var floor = go.AddComponent<MovingFloor>();
            floor.positionRotations = new[] { (Vector3)position, (Vector3)(position + new Vector2(0f, -16f)) };
            floor.moveDurMin = floor.moveDurMax = 3f;
            floor.cellGridWidth = size.x;
            floor.cellGridHeight = size.y;
        }

        static void Teleportals(Transform parent, Vector2 a, Vector2 b)
        {
            var first = Teleportal(parent, a);
            var second = Teleportal(parent, b);
            first.exit = second;
            second.exit = first;
        }

        static Teleportal Teleportal(Transform parent, Vector2 position)
        {
            var go = Build.Obj("Teleportal", parent, position).Tag("Teleportal").Layer("Teleportal");
            Build.Box(go, new Vector2(2f, 0.5f), true);
            var wall = Build.Obj("Teleport_Wall_Exit", go.transform);
            Build.Renderer<MeshRenderer>(wall, "m_teleportal").sharedMaterial.SetColor("_Color", new Color(0.3f, 0.8f, 1f));
            wall.AddComponent<ScrollingUV>().scrollSpeed = new Vector2(0f, 0.5f);
            Build.Renderer<MeshRenderer>(Build.Obj("GroundGlow", wall.transform), "m_glow");
            return go.AddComponent<Teleportal>();
        }

        static void Manholes(Transform parent, Vector2 a, Vector2 b)
        {
            foreach (var position in new[] { a, b })
            {
                var go = Build.Obj("Manhole", parent, position).Tag("Teleportal").Layer("Teleportal");
                var manhole = go.AddComponent<Manhole>();
                manhole.collider = Build.Circle(go, 0.8f, true);
                manhole.lid = Build.Obj("Lid", go.transform).transform;
                manhole.lidHeightCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 0f);
                manhole.lidRotationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            }
        }

        /// <summary>A 2x2 floor tile whose collider is on the root and whose visual is the "Floor" child.</summary>
        static GameObject Tile(string name, Transform parent, Vector2 position, out GameObject floor, out MeshRenderer renderer)
        {
            var go = Build.Obj(name, parent, position).Layer("Floor");
            Build.Box(go, new Vector2(2f, 2f), true);
            floor = Build.Obj("Floor", go.transform);
            floor.AddComponent<MeshFilter>();
            renderer = Build.Renderer<MeshRenderer>(floor, "m_floor");
            return go;
        }

        static void TrapFloor(Transform parent, Vector2 position)
        {
            var trap = Tile("TrapFloor", parent, position, out var floor, out var renderer).Tag("TrapFloor").AddComponent<TrapFloor>();
            trap.floor = floor;
            trap.floorRenderer = renderer;
        }

        static void FallingFloor(Transform parent, Vector2 position)
        {
            var falling = Tile("FallingFloor", parent, position, out var floor, out var renderer).AddComponent<FallingFloor>();
            falling.floor = floor;
            falling.floorRenderer = renderer;
        }
    }
}

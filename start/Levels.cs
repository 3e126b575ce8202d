using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

namespace Start
{
    /// <summary>
    /// The level scenes and their LevelAssets: a plain arena with a switch, a door, plants and
    /// props; a workshop with the moving and failing floors, teleportals, manholes and water; a
    /// kitchen with the moving obstacles and a charger; a tutorial; and a dessert arena that needs
    /// a DLC pack. Floors are trigger boxes on the floor layers, walls solid boxes on "Obstacle";
    /// anywhere without floor is a fall.
    /// </summary>
    public static class Levels
    {
        public static readonly Dictionary<string, Action> All = new Dictionary<string, Action>
        {
            { "Level_Arena", () => Arena("Level_Arena") },
            { "Level_Workshop", Workshop },
            { "Level_Kitchen", Kitchen },
            { "Level_Tutorial", Tutorial },
            { "Level_Dessert", () => Arena("Level_Dessert") },
        };

        static readonly List<SettingsManager.MatchType> allModes = new List<SettingsManager.MatchType>
        {
            SettingsManager.MatchType.DeathMatch, SettingsManager.MatchType.GoldenDisc, SettingsManager.MatchType.HideAndSeek,
        };

        public static List<LevelAsset> Assets()
        {
            var kitchen = Asset("Level_Kitchen", LevelAsset.Complexity.Advanced, DownloadableContentID.None);
            // Its charger is no hider or seeker (Actor.CollisionEnter2D takes every actor for a player then).
            kitchen.supportedMatchTypes.Remove(SettingsManager.MatchType.HideAndSeek);
            return new List<LevelAsset>
            {
                Asset("Level_Arena", LevelAsset.Complexity.Simple, DownloadableContentID.None),
                Asset("Level_Workshop", LevelAsset.Complexity.Advanced, DownloadableContentID.None),
                kitchen,
                Asset("Level_Tutorial", LevelAsset.Complexity.Tutorial, DownloadableContentID.None),
                Asset("Level_Dessert", LevelAsset.Complexity.Simple, DownloadableContentID.JustDessertsPack),
            };
        }

        static LevelAsset Asset(string path, LevelAsset.Complexity complexity, DownloadableContentID dlc)
        {
            var asset = ScriptableObject.CreateInstance<LevelAsset>();
            asset.name = path;
            asset.path = path;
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
            Destructable(t, new Vector2(-15f, -1f));
            Shrub(t, new Vector2(15.5f, 0f));
            Signpost(t, new Vector2(-15f, 9f));
            Grass(t, new Vector2(-16f, -11f));
            Build.Add<CameraMagnet>("CameraMagnet", t, new Vector3(0f, 8f, 0f)).cameraMagnetism = 0.1f;
        }

        static void Workshop()
        {
            var level = NewLevel("Level_Workshop", new Vector2(40f, 26f));
            var t = level.transform;
            // Two halves with a chasm of water between them; a moving floor, teleportals and
            // manholes cross it, and at the bottom a pontoon that sinks under whoever stands on it.
            // The left half has a pit bridged by trap floors and a random chunk of walls, the right
            // half a turntable, and its top rows are floors that fall when the level falls apart.
            Floor(t, new Vector2(-11f, 2.5f), new Vector2(18f, 21f));
            Floor(t, new Vector2(11f, -3f), new Vector2(18f, 20f));
            Walls(t, new Vector2(40f, 26f));
            var water = Build.Obj("Water", t).Layer("Water");
            Build.Box(water, new Vector2(4f, 26f), true);
            var floor = MovingFloor(t, new Vector2(0f, 8f), new Vector2(4f, 4f));
            // Its roller turns as it goes (the roller's right runs along the floor's path).
            var roller = Build.Add<MovingFloorRollingPin>("Roller", floor.transform);
            roller.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
            roller.roller = Build.Obj("Pin", roller.transform).transform;
            roller.spinFactor = 30f;
            roller.pairedMovingFloor = floor;
            Teleportals(t, new Vector2(-6f, -6f), new Vector2(6f, -6f));
            Manholes(t, new Vector2(-14f, 8f), new Vector2(14f, -8f));
            for (int x = -18; x < -2; x += 2)
                for (int y = -11; y <= -9; y += 2)
                {
                    var trap = TrapFloor(t, new Vector2(x, y));
                    // A crate on a trap tile sinks with it.
                    if (x == -6 && y == -9) Destructable(trap.floor.transform, Vector2.zero);
                }
            for (int x = 3; x < 20; x += 2)
                for (int y = 8; y <= 12; y += 2)
                    FallingFloor(t, new Vector2(x, y));
            level.isFallingApart = true;
            Plant(t, new Vector2(-8f, 4f));
            GoldenTotem(t, new Vector2(-11f, 0f));
            Turntable(t, new Vector2(15f, -2f));
            Pontoon(t, new Vector2(0f, -11f));
            var chunk = Build.Add<LevelRandomChunk>("RandomChunk", t, new Vector3(-16f, -5f, 0f));
            chunk.placeholder = Build.Obj("Placeholder", chunk.transform);
        }

        /// <summary>
        /// The moving obstacles, one of each kind, and a charger. The switch slides a wall, presses
        /// the butter (whose face smiles) against the left wall, swings a gate, rolls a pin and
        /// launches a roped platform; a block runs along the top, a tram loops round the middle
        /// breaking what is in its way, and a bull wanders on the left.
        /// </summary>
        static void Kitchen()
        {
            var level = NewLevel("Level_Kitchen", new Vector2(40f, 26f));
            var t = level.transform;
            Floor(t, Vector2.zero, new Vector2(40f, 26f));
            Walls(t, new Vector2(40f, 26f));
            GoldenTotem(t, Vector2.zero);

            var slider = Mover<MovingObstacle>("Slider", t, new Vector2(1f, 4f), false, new Vector2(18f, 0f), new Vector2(15f, 0f));
            var butter = Mover<MovingObstacleButter>("Butter", t, new Vector2(4f, 3f), false, new Vector2(-13f, 9f), new Vector2(-18f, 9f));
            butter.butterAnimator = butter.gameObject.AddComponent<Animator>();
            butter.gameObject.AddComponent<ExpressiveObstacle>().faceplate =
                Build.Renderer<MeshRenderer>(Build.Obj("Face", butter.transform, new Vector3(0f, -1.5f, -1f)), "m_face");
            var gate = Mover<MovingObstacleRotating>("Gate", t, new Vector2(6f, 1f), false, new Vector2(13f, -8f), new Vector2(13f, -8f));
            gate.isRotatingObstacle = true;
            gate.rotations = new[] { 0f, 90f };
            var pin = Mover<MovingObstacleRollingPin>("RollingPin", t, new Vector2(1.2f, 5f), false, new Vector2(-13f, -8f), new Vector2(-7f, -8f));
            pin.roller = Build.Obj("Roller", pin.transform).transform;
            pin.spinFactor = 30f;
            var sw = SwitchFor(t, new Vector2(0f, -11.5f), null);
            sw.movingObstacles = new MovingObstacle[] { slider, butter, gate, pin };
            sw.movingFloors = new[] { Catapult(t, new Vector2(15f, 9f), new Vector2(15f, 4f), new Vector2(15f, 12.5f)) };

            var block = Mover<MovingObstacleCycling>("Conveyor", t, new Vector2(2f, 1f), true, new Vector2(-6f, 11f), new Vector2(6f, 11f));
            block.movementState = MovingObstacle.MovementState.Moving;
            block.moveDur = 3f;
            Tram(t, new Vector2(-9f, 0f), new Vector2(-9f, 6f), new Vector2(9f, 6f), new Vector2(9f, 0f), new Vector2(9f, -6f), new Vector2(-9f, -6f), new Vector2(-9f, 0f));
            Destructable(t, new Vector2(0f, -4.5f));
            Bull(t, new Vector2(-15f, -1f));
            ActorPrefabs.Charger(t, new Vector2(18f, -11f), CharacterType.Chips);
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

        static MovingFloor MovingFloor(Transform parent, Vector2 position, Vector2 size)
        {
            var go = Block("MovingFloor", parent, position, size, "MovingFloor", true, "m_movingfloor").Tag("MovingFloor");
            var floor = go.AddComponent<MovingFloor>();
            floor.positionRotations = new[] { (Vector3)position, (Vector3)(position + new Vector2(0f, -16f)) };
            floor.moveDurMin = floor.moveDurMax = 3f;
            floor.cellGridWidth = size.x;
            floor.cellGridHeight = size.y;
            return floor;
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
                Build.Circle(go, 0.8f, true);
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

        static TrapFloor TrapFloor(Transform parent, Vector2 position)
        {
            var trap = Tile("TrapFloor", parent, position, out var floor, out var renderer).Tag("TrapFloor").AddComponent<TrapFloor>();
            trap.floor = floor;
            trap.floorRenderer = renderer;
            return trap;
        }

        static void FallingFloor(Transform parent, Vector2 position)
        {
            var falling = Tile("FallingFloor", parent, position, out var floor, out var renderer).AddComponent<FallingFloor>();
            falling.floor = floor;
            falling.floorRenderer = renderer;
        }
        // ---------------------------------------------------------------- props

        /// <summary>A crate that breaks into pieces when hit (DestructableObstacle and its Debris3D).</summary>
        static void Destructable(Transform parent, Vector2 position)
        {
            var crate = Block("Destructable", parent, position, new Vector2(1.5f, 1.5f), "Obstacle", false, "m_crate").Tag("InteractiveObstacle").AddComponent<DestructableObstacle>();
            crate.obstacleMaterial = InteractiveObstacle.ObstacleMaterial.Wood;
            crate.particleEffect = PFXType.Debris;
            crate.derisParent = Build.Obj("Debris", crate.transform).transform;
            for (int i = 0; i < 3; i++)
            {
                var piece = Build.Obj("Piece", crate.derisParent, new Vector3(i - 1f, 0f, 0f) * 0.4f).Layer("Particle3D");
                Build.Circle(piece, 0.3f, true);
                Build.Renderer<MeshRenderer>(piece, "m_crate");
                piece.AddComponent<Debris3D>().obstacleLayers = Build.Mask("Obstacle");
            }
        }

        /// <summary>
        /// A shrub on a spring: hits wobble it, and so does brushing past its wider collider (on
        /// "Default", which actors do not walk into).
        /// </summary>
        static void Shrub(Transform parent, Vector2 position)
        {
            var go = Block("Shrub", parent, position, new Vector2(1f, 1f), "Obstacle", false, "m_shrub").Tag("InteractiveObstacle");
            var shrub = go.AddComponent<WobblyObstacle>();
            shrub.obstacleMaterial = InteractiveObstacle.ObstacleMaterial.Shrub;
            shrub.root = Build.Obj("Root", go.transform).transform;
            shrub.spring = Build.Obj("Spring", go.transform, new Vector3(0f, 0f, -2f)).AddComponent<Rigidbody>();
            Build.Obj("Rest", shrub.spring.transform);
            var brush = Build.Obj("WobbleCollider", go.transform).Layer("Default");
            Build.Circle(brush, 1.2f);
            brush.AddComponent<ShrubWobbleCollider>().wobblyObstacle = shrub;
        }

        /// <summary>A signpost that plays its hit animation; its sign faces the camera.</summary>
        static void Signpost(Transform parent, Vector2 position)
        {
            var go = Block("Signpost", parent, position, new Vector2(1f, 1f), "Obstacle", false, "m_signpost").Tag("InteractiveObstacle");
            var post = go.AddComponent<AnimatedObstacle>();
            post.obstacleMaterial = InteractiveObstacle.ObstacleMaterial.Wood;
            post.anim = go.AddComponent<Animator>();
            Build.Renderer<MeshRenderer>(Build.Obj("Sign", go.transform, new Vector3(0f, 0f, -2f)), "m_sign").gameObject.AddComponent<Billboard>();
        }

        /// <summary>A 5x5 patch of grass tiles that bends where players move through it.</summary>
        static void Grass(Transform parent, Vector2 position)
        {
            var go = Build.Obj("Grass", parent, position);
            go.AddComponent<MeshFilter>();
            Build.Renderer<MeshRenderer>(go, "m_grass");
            var patch = go.AddComponent<FoliagePatch>();
            Build.Set(patch, "tileMeshPrefab", new Mesh
            {
                name = "grass_tile",
                vertices = new[] { new Vector3(-0.5f, 0f, 0f), new Vector3(0.5f, 0f, 0f), new Vector3(0f, 0f, -1f) },
                uv = new[] { Vector2.zero, Vector2.right, Vector2.up },
                triangles = new[] { 0, 1, 2 },
            });
            var points = new bool[patch.xTileCount * patch.yTileCount];
            for (int i = 0; i < points.Length; i++) points[i] = true;
            Build.Set(patch, "activePoints", points);
        }

        /// <summary>A floor that turns a quarter at a time (its belt scrolls while it turns).</summary>
        static void Turntable(Transform parent, Vector2 position)
        {
            var go = Block("Turntable", parent, position, new Vector2(4f, 4f), "MovingFloor", true, "m_movingfloor").Tag("MovingFloor");
            var floor = go.AddComponent<MovingFloorAnimationCurve>();
            floor.useRotations = true;
            floor.positionRotations = new Vector3[4];
            for (int i = 0; i < 4; i++) floor.positionRotations[i] = new Vector3(position.x, position.y, i * 90f);
            floor.moveDurMin = floor.moveDurMax = 3f;
            floor.rotationCurve = AnimationCurve.EaseInOut(0.5f, 0f, 1f, 1f);
            floor.cellGridWidth = floor.cellGridHeight = 4f;
            var belt = Build.Obj("Belt", go.transform);
            Build.Renderer<MeshRenderer>(belt, "m_belt");
            floor.scrollingUV = belt.AddComponent<ScrollingUV>();
        }

        /// <summary>A raft of floor on the water that sinks a little under whoever stands on it; its deck wobbles.</summary>
        static void Pontoon(Transform parent, Vector2 position)
        {
            var go = Build.Obj("Pontoon", parent, position).Layer("Floor");
            Build.Box(go, new Vector2(6f, 2f), true);
            go.AddComponent<SinkWhenStoodOn>();
            var deck = Build.Obj("Deck", go.transform);
            Build.Renderer<MeshRenderer>(deck, "m_floor");
            deck.AddComponent<WobbleGround>();
        }

        /// <summary>The chunks a LevelRandomChunk picks from (LevelManager.levelChunks): two small wall layouts.</summary>
        public static GameObject[] Chunks() => new[]
        {
            Chunk("Chunk_Corner", new Vector2(0f, 1f), new Vector2(1f, 0f)),
            Chunk("Chunk_Pillars", new Vector2(-1f, -1f), new Vector2(1f, 1f)),
        };

        static GameObject Chunk(string name, params Vector2[] walls)
        {
            var go = Build.Obj(name);
            foreach (var wall in walls) Wall(go.transform, wall, Vector2.one);
            return go;
        }

        // ---------------------------------------------------------------- moving obstacles

        /// <summary>
        /// A moving obstacle: a solid box tagged "MovingObstacle" that stands at the first of its
        /// positions. Those that jump or turn on their own interpolate.
        /// </summary>
        static T Mover<T>(string name, Transform parent, Vector2 size, bool interpolated, params Vector2[] positions) where T : MovingObstacle
        {
            var go = Block(name, parent, positions[0], size, "Obstacle", false, "m_" + name.ToLowerInvariant()).Tag("MovingObstacle");
            if (interpolated) go.AddComponent<InterpolatedTransform>();
            var mover = go.AddComponent<T>();
            mover.positions = positions;
            mover.speedTrailPFX = new GameObject[0];
            Build.Set(mover, "audioCurve", new AnimationCurve());
            if (interpolated) go.AddComponent<InterpolatedTransformUpdater>();
            return mover;
        }

        /// <summary>A platform the switch launches to its second point and back, roped to a post.</summary>
        static MovingFloorReactive Catapult(Transform parent, Vector2 position, Vector2 target, Vector2 post)
        {
            var go = Block("Catapult", parent, position, new Vector2(4f, 4f), "MovingFloor", true, "m_movingfloor").Tag("MovingFloor");
            var floor = go.AddComponent<MovingFloorReactive>();
            floor.positions = new Vector3[] { position, target };
            floor.renderers = new Renderer[] { go.GetComponent<MeshRenderer>() };
            floor.speedTrailPFX = new GameObject[0];
            floor.cellGridWidth = floor.cellGridHeight = 4f;
            Build.Set(floor, "audioCurve", new AnimationCurve());
            var rope = Build.Obj("Rope", parent);
            Build.Renderer<LineRenderer>(rope, "m_rope");
            var dynamicRope = rope.AddComponent<DynamicRope>();
            dynamicRope.startAnchor = Build.Obj("Post", parent, post).transform;
            dynamicRope.endAnchor = go.transform;
            floor.dynamicRopes = new[] { dynamicRope };
            return floor;
        }

        /// <summary>
        /// A tram looping along a Bezier line: it bounces players, rings its bell at whatever comes
        /// in front, breaks what it runs into, and carries a sign that stays upright.
        /// </summary>
        static void Tram(Transform parent, params Vector2[] points)
        {
            var line = Build.Add<BezierCurve>("TramLine", parent);
            line.controlPoints = Array.ConvertAll(points, p => Build.Obj("Point", line.transform, p).transform);
            var tram = Mover<MovingObstacleBezier>("Tram", parent, new Vector2(2.5f, 1.5f), true, points[0]);
            Build.Set(tram, "spline", line);
            Build.Set(tram, "speed", 4f);
            tram.movementState = MovingObstacle.MovementState.Moving;
            tram.bouncePlayer = true;
            tram.gameObject.AddComponent<DestructableObstacleDestroyer>().collisionLayer = Build.Mask("Obstacle", "Player", "Collectables", "Particle3D");
            var bell = Build.Obj("Bell", tram.transform, new Vector3(2.5f, 0f, 0f));
            Build.Box(bell, new Vector2(2f, 2f), true);
            bell.AddComponent<TramBellDetector>();
            Build.Add<IgnoreParentRotation>("Sign", tram.transform, new Vector3(0f, 0f, -2f));
        }

        /// <summary>A bull wandering within a few units of where it stands, bouncing as it goes.</summary>
        static void Bull(Transform parent, Vector2 position)
        {
            var bull = Mover<MovingObstacleBull>("Bull", parent, new Vector2(1.5f, 2.5f), true, position);
            var model = Build.Obj("Model", bull.transform);
            Build.Renderer<MeshRenderer>(model, "m_bull");
            var jiggle = AnimationCurve.EaseInOut(0f, 1.3f, 1f, 1f);
            Build.Set(bull, "model", model);
            Build.Set(bull, "maximumRadius", 3f);
            Build.Set(bull, "turningSpeedCurve", AnimationCurve.Linear(0f, 1f, 1f, 0.5f));
            Build.Set(bull, "bounceCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f)));
            Build.Set(bull, "bounceRate", 2f);
            Build.Set(bull, "bounceHeight", 0.3f);
            Build.Set(bull, "jiggleDuration", 0.3f);
            Build.Set(bull, "jiggleCurveX", jiggle);
            Build.Set(bull, "jiggleCurveY", jiggle);
            Build.Set(bull, "jiggleCurveZ", jiggle);
            Build.Set(bull, "bouncePFX", Build.Particles("BouncePFX", bull.transform));
        }
    }
}

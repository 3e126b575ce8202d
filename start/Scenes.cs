/*
 * Builds the object hierarchies of two scenes in code. BuildBoot makes the persistent settings,
 * data and audio managers and a startup canvas whose spinner, FMOD logo and two logo images are
 * wired into Startup. BuildGameScene first sets the 2D layer collision rules, then creates the
 * game managers, the pathfinder, a configured LevelManager and a camera rig under one root. It
 * records the key managers in a GameSceneRefs and passes it to ActorPrefabs.Build and then
 * UIScene.Build, so both builders run only after every manager they may reference exists.
 */
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    /// <summary>
    /// The objects the engine would load from the boot scene and from "GameScene". The actor and
    /// effect prefabs are made by ActorPrefabs, the menus and HUD by UIScene, the levels by Levels.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// The managers of GameScene, handed to the prefab and UI builders.
        /// </summary>
        public class GameSceneRefs
        {
            /// <summary>
            /// Parent of every GameScene object; filled first so later objects can be created under
            /// it.
            /// </summary>
            public Transform root;
            public GameManager gameManager;
            public LevelManager levelManager;
            public ParticleManager particleManager;
            public CellManager cellManager;
            public DecalManager decalManager;
            public Camera3D camera3D;
        }

        /// <summary>
        /// The spinner and FMOD logo start hidden, so Startup is the one to show them when it needs
        /// them.
        /// </summary>
        public static void BuildBoot()
        {
            // The second pack is the one announced in the lobby.
            Build.Obj("SettingsManager").AddComponent<SettingsManager>().announceDLCTwo = true;
            Build.Obj("DataManager").AddComponent<DataManager>();
            Build.Obj("AudioManager").AddComponent<AudioManager>();

            var startupCamera = Build.Obj("StartupCamera");
            startupCamera.AddComponent<Camera>();

            var canvas = Build.UI("StartupCanvas");
            canvas.AddComponent<Canvas>();
            var startup = canvas.AddComponent<Startup>();
            startup.camera = startupCamera;
            startup.spinner = (RectTransform)Build.UI("Spinner", canvas.transform).transform;
            startup.spinner.gameObject.SetActive(false);
            startup.fmodLogo = (RectTransform)Build.UI("FmodLogo", canvas.transform).transform;
            startup.fmodLogo.gameObject.SetActive(false);
            // The array length sets how many logos are made; with 2 the sprites loaded are "logo0"
            // and "logo1".
            startup.logos = new RectTransform[2];
            for (int i = 0; i < startup.logos.Length; i++)
            {
                var logo = Build.UI("Logo" + i, canvas.transform);
                logo.AddComponent<CanvasGroup>();
                logo.AddComponent<Image>().sprite = Build.Sprite("logo" + i);
                startup.logos[i] = (RectTransform)logo.transform;
            }
            // Startup's own DontDestroyOnLoad keeps it (and the boot camera) across loads.
            Object.DontDestroyOnLoad(startupCamera);
        }

        public static void BuildGameScene()
        {
            // The layer collision matrix: the boundary meets nothing, and a switch meets only
            // projectiles and the actors' child colliders (on "Default").
            for (int layer = 0; layer < 32; layer++)
            {
                // Runs for all 32 layers, including Boundary itself, so nothing collides with the
                // boundary.
                Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Boundary"), layer);
                // Because every layer other than those two is skipped, Switch also ignores
                // collisions with its own layer.
                if (layer != LayerMask.NameToLayer("Projectile") && layer != LayerMask.NameToLayer("Default"))
                    Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Switch"), layer);
            }

            // GameSceneRefs is filled in step by step below and is complete only just before the
            // builders are called.
            var refs = new GameSceneRefs { root = Build.Obj("GameScene").transform };
            var managers = Build.Obj("Managers", refs.root);

            refs.gameManager = managers.AddComponent<GameManager>();
            managers.AddComponent<TimeKeeper>();
            refs.particleManager = managers.AddComponent<ParticleManager>();
            refs.cellManager = managers.AddComponent<CellManager>();
            managers.AddComponent<ColorManager>();
            refs.decalManager = managers.AddComponent<DecalManager>();
            managers.AddComponent<SteamUpdater>();
            managers.AddComponent<SteamAchievementManager>();

            // Created before the LevelManager because lm.pathfinder is assigned from it.
            var pathfinder = Build.Add<AstarPath>("Pathfinder", refs.root);

            refs.levelManager = Build.Add<LevelManager>("LevelManager", refs.root);
            var lm = refs.levelManager;
            // Starts empty, so no level is excluded by this list.
            lm.levelAssets = Levels.Assets();
            lm.switchIncompatibleLevels = new List<LevelAsset>();
            lm.pathfinder = pathfinder;
            // Each mask combines the named layers; Floor, MovingFloor and WetFloor all count as
            // floor.
            lm.floorLayers = Build.Mask("Floor", "MovingFloor", "WetFloor");
            lm.extinguishingLayers = Build.Mask("Water");
            // The close check avoids obstacles and collectables, while the far check avoids
            // collectables only.
            lm.powerupSpawnAvoidLayersClose = Build.Mask("Obstacle", "Collectables");
            lm.powerupSpawnAvoidLayersFar = Build.Mask("Collectables");
            // Eases from 0 at time 0 to 1 at time 1, slow at both ends.
            lm.shrinkCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
            lm.levelChunks = Build.Prefab(Levels.Chunks);
            var boundary = Build.Obj("LevelBoundary", refs.root).Layer("Boundary");
            // A 40 by 30 box on the Boundary layer, which the matrix above keeps from colliding
            // with anything.
            lm.levelBoundary = Build.Box(boundary, new Vector2(40f, 30f), true);
            lm.shrinkingBoundsMarker = Build.Particles("ShrinkingBoundsMarker", refs.root);

            var cameraRig = Build.Obj("Camera3D", refs.root);
            refs.camera3D = cameraRig.AddComponent<Camera3D>();
            cameraRig.AddComponent<CameraFX>().vignetteMaterial = Build.Material("m_vignette");
            cameraRig.AddComponent<Moments.Recorder>();
            // The "MainCamera" tag makes this camera the one Unity returns from Camera.main.
            var gameCamera = Build.Obj("GameCamera", cameraRig.transform).Tag("MainCamera");
            refs.camera3D.gameCamera = gameCamera.AddComponent<Camera>();
            // Rain is built under the rig so it moves with the camera, but it stays off until
            // something activates it.
            refs.camera3D.rain = Build.Particles("Rain", cameraRig.transform, true).gameObject;
            refs.camera3D.rain.SetActive(false);

            ActorPrefabs.Build(refs);
            UIScene.Build(refs);
        }
    }
}

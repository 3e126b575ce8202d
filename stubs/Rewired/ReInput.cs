// Stands in for Rewired (the input library): ReInput, the static entry to its players,
// controllers, actions and configuration. There are eight players (ids 0..7) and the System
// player, made on first use; player 0 starts with the keyboard. At the end of every frame it keeps
// each player's and controller's values, so that ...Down / ...Up hold for exactly one frame.
// EngineHost.Reset clears all of it. Written for this project.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public static class ReInput
    {
        const int k_PlayerCount = 8;

        static List<Player> s_Players;
        static Player s_SystemPlayer;
        internal static Keyboard s_Keyboard;
        static readonly List<Joystick> s_Joysticks = new List<Joystick>();
        static int s_NextJoystickId;
        static int s_ActivitySeq;
        static Controller s_LastActive;
        static readonly HashSet<string> s_Unknown = new HashSet<string>();

        static ReInput()
        {
            EngineHost.s_LateUpdateHooks.Add(EndFrame);
            EngineHost.s_ResetHooks.Add(ResetAll);
        }

        public static bool isReady => true;
        public static PlayerHelper players { get; } = new PlayerHelper();
        public static ControllerHelper controllers { get; } = new ControllerHelper();
        public static MappingHelper mapping { get; } = new MappingHelper();
        public static ConfigHelper configuration { get; private set; } = new ConfigHelper();

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        /// <summary>
        /// Puts every player back as the configuration starts it (no joysticks, player 0 with the
        /// keyboard, default maps, nothing set), then auto-assigns the connected joysticks again.
        /// Keys held and joysticks connected stay as they are.
        /// </summary>
        public static void Reset()
        {
            foreach (var p in AllPlayersList()) p.ResetToDefaults();
            foreach (var j in s_Joysticks) AutoAssign(j);
        }

        // ---------------------------------------------------------------- internals

        static List<Player> AllPlayersList()
        {
            if (s_Players == null)
            {
                s_Players = new List<Player>();
                for (int i = 0; i < k_PlayerCount; i++) s_Players.Add(new Player(i, "Player" + i, "Player " + (i + 1)));
                s_SystemPlayer = new Player(Player.SystemPlayerId, "SYSTEM", "System");
            }
            var all = new List<Player>(s_Players);
            all.Add(s_SystemPlayer);
            return all;
        }

        static void EndFrame()
        {
            // Players first: their values read the controllers before taps are let go.
            if (s_Players != null)
                foreach (var p in AllPlayersList()) p.EndFrame();
            s_Keyboard?.EndFrame();
            foreach (var j in s_Joysticks) j.EndFrame();
        }

        static void ResetAll()
        {
            s_Players = null;
            s_SystemPlayer = null;
            s_Keyboard = null;
            s_Joysticks.Clear();
            s_NextJoystickId = 0;
            s_ActivitySeq = 0;
            s_LastActive = null;
            s_Unknown.Clear();
            configuration = new ConfigHelper();
            ControllerConnectedEvent = null;
            ControllerPreDisconnectEvent = null;
            ControllerDisconnectedEvent = null;
            ControllerMap.ResetIds();
            ActionElementMap.ResetIds();
        }

        internal static void NoteActive(Controller c)
        {
            c.m_LastActiveSeq = ++s_ActivitySeq;
            s_LastActive = c;
        }

        /// <summary>An action the game asks for; an unknown name is logged once and reads as nothing.</summary>
        internal static InputAction ActionForGame(string actionName)
        {
            var a = mapping.GetAction(actionName);
            if (a == null && s_Unknown.Add(actionName ?? "")) Debug.LogError("Rewired: no action named \"" + actionName + "\".");
            return a;
        }

        internal static InputAction ActionForGame(int actionId)
        {
            var a = mapping.GetAction(actionId);
            if (a == null && s_Unknown.Add("#" + actionId)) Debug.LogError("Rewired: no action with id " + actionId + ".");
            return a;
        }

        /// <summary>An action the host or a test names; an unknown name is a mistake in the caller.</summary>
        internal static int ActionIdForHost(string actionName)
        {
            var a = mapping.GetAction(actionName);
            if (a == null) throw new ArgumentException("Rewired: no action named \"" + actionName + "\".", nameof(actionName));
            return a.id;
        }

        static void AutoAssign(Joystick j)
        {
            if (!configuration.autoAssignJoysticks) return;
            foreach (var p in players.Players)
            {
                if (p.controllers.ContainsController(j)) return;
                if (configuration.assignJoysticksToPlayingPlayersOnly && !p.isPlaying) continue;
                if (p.controllers.joystickCount >= configuration.maxJoysticksPerPlayer) continue;
                p.controllers.AddController(j, true);
                return;
            }
        }

        // ---------------------------------------------------------------- helpers

        public sealed class PlayerHelper
        {
            internal PlayerHelper()
            {
            }

            public int playerCount => k_PlayerCount;

            /// <summary>The game's players, ids 0..7 (not the System player).</summary>
            public IList<Player> Players
            {
                get
                {
                    AllPlayersList();
                    return s_Players.AsReadOnly();
                }
            }

            /// <summary>The game's players and then the System player.</summary>
            public IList<Player> AllPlayers => AllPlayersList().AsReadOnly();

            public Player GetPlayer(int playerId)
            {
                foreach (var p in AllPlayersList())
                    if (p.id == playerId) return p;
                return null;
            }

            public Player GetPlayer(string playerName)
            {
                foreach (var p in AllPlayersList())
                    if (p.name == playerName) return p;
                return null;
            }

            public Player GetSystemPlayer()
            {
                AllPlayersList();
                return s_SystemPlayer;
            }
        }

        public sealed class ControllerHelper
        {
            internal ControllerHelper()
            {
            }

            public Keyboard Keyboard => s_Keyboard ?? (s_Keyboard = new Keyboard());
            public IList<Joystick> Joysticks => s_Joysticks.AsReadOnly();
            public int joystickCount => s_Joysticks.Count;
            public int controllerCount => s_Joysticks.Count + 1;

            public IEnumerable<Controller> Controllers
            {
                get
                {
                    var list = new List<Controller> { Keyboard };
                    list.AddRange(s_Joysticks);
                    return list;
                }
            }

            public Joystick GetJoystick(int joystickId) => s_Joysticks.Find(j => j.id == joystickId);

            public Controller GetController(ControllerType controllerType, int controllerId)
            {
                if (controllerType == ControllerType.Keyboard) return controllerId == 0 ? Keyboard : null;
                if (controllerType == ControllerType.Joystick) return GetJoystick(controllerId);
                return null;
            }

            /// <summary>True while any key or joystick button is held.</summary>
            public bool GetAnyButton()
            {
                foreach (var c in Controllers)
                    if (c.GetAnyButton()) return true;
                return false;
            }

            /// <summary>True in the frame any key or joystick button went down.</summary>
            public bool GetAnyButtonDown()
            {
                foreach (var c in Controllers)
                    if (c.GetAnyButtonDown()) return true;
                return false;
            }

            /// <summary>The controller that last had input, or null.</summary>
            public Controller GetLastActiveController() => s_LastActive;

            public ControllerType GetLastActiveControllerType() => s_LastActive != null ? s_LastActive.type : ControllerType.Keyboard;

            // ------------------------------------------------------------ the host's side

            /// <summary>
            /// Connects a virtual joystick (host and tests): it gets the next joystick id, is
            /// auto-assigned when the configuration says so, and ControllerConnectedEvent is raised.
            /// Joysticks of one hardware name share a hardwareTypeGuid.
            /// </summary>
            public Joystick AddVirtualJoystick(string hardwareName = "Virtual Gamepad")
            {
                var j = new Joystick(s_NextJoystickId++, hardwareName);
                s_Joysticks.Add(j);
                AutoAssign(j);
                ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(j));
                return j;
            }

            /// <summary>Disconnects a virtual joystick: it leaves every player and the disconnect events are raised.</summary>
            public void RemoveVirtualJoystick(Joystick joystick)
            {
                if (joystick == null || !s_Joysticks.Contains(joystick)) return;
                var args = new ControllerStatusChangedEventArgs(joystick);
                ControllerPreDisconnectEvent?.Invoke(args);
                foreach (var p in AllPlayersList()) p.controllers.RemoveController(joystick);
                s_Joysticks.Remove(joystick);
                joystick.isConnected = false;
                joystick.ReleaseAll();
                if (s_LastActive == joystick) s_LastActive = null;
                ControllerDisconnectedEvent?.Invoke(args);
            }
        }

        public sealed class MappingHelper
        {
            internal MappingHelper()
            {
            }

            public IList<InputAction> Actions => Array.AsReadOnly(InputTable.Actions);

            public InputAction GetAction(int actionId) => Array.Find(InputTable.Actions, a => a.id == actionId);
            public InputAction GetAction(string actionName) => Array.Find(InputTable.Actions, a => a.name == actionName);

            /// <summary>The action's id, or -1.</summary>
            public int GetActionId(string actionName) => GetAction(actionName)?.id ?? -1;

            /// <summary>A fresh copy of a default keyboard map, or null if the table has none.</summary>
            public ControllerMap GetKeyboardMapInstance(int categoryId, int layoutId) => InputTable.CreateKeyboardMap(categoryId, layoutId);
        }

        public sealed class ConfigHelper
        {
            internal ConfigHelper()
            {
            }

            public bool useXInput { get; set; } = true;
            /// <summary>A joystick that connects goes to the first player with room for it.</summary>
            public bool autoAssignJoysticks { get; set; } = true;
            public int maxJoysticksPerPlayer { get; set; } = 1;
            public bool assignJoysticksToPlayingPlayersOnly { get; set; }
        }
    }
}

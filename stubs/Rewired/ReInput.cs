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
        static readonly HashSet<string> s_Unknown = new HashSet<string>();

        static ReInput()
        {
            EngineHost.s_LateUpdateHooks.Add(EndFrame);
            EngineHost.s_ResetHooks.Add(ResetAll);
        }

        public static PlayerHelper players { get; } = new PlayerHelper();
        public static ControllerHelper controllers { get; } = new ControllerHelper();
        public static MappingHelper mapping { get; } = new MappingHelper();
        public static ConfigHelper configuration { get; private set; } = new ConfigHelper();

        /// <summary>
        /// Puts every player back as the configuration starts it (player 0 with the keyboard,
        /// default maps, nothing set). Keys held stay as they are.
        /// </summary>
        public static void Reset()
        {
            foreach (var p in AllPlayersList()) p.ResetToDefaults();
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
        }

        static void ResetAll()
        {
            s_Players = null;
            s_SystemPlayer = null;
            s_Keyboard = null;
            s_Unknown.Clear();
            configuration = new ConfigHelper();
            ControllerMap.ResetIds();
            ActionElementMap.ResetIds();
        }

        /// <summary>An action the game asks for; an unknown name is logged once and reads as nothing.</summary>
        internal static InputAction ActionForGame(string actionName)
        {
            var a = mapping.GetAction(actionName);
            if (a == null && s_Unknown.Add(actionName ?? "")) Debug.LogError("Rewired: no action named \"" + actionName + "\".");
            return a;
        }

        /// <summary>An action the host or a test names; an unknown name is a mistake in the caller.</summary>
        internal static int ActionIdForHost(string actionName)
        {
            var a = mapping.GetAction(actionName);
            if (a == null) throw new ArgumentException("Rewired: no action named \"" + actionName + "\".", nameof(actionName));
            return a.id;
        }

        // ---------------------------------------------------------------- helpers

        public sealed class PlayerHelper
        {
            internal PlayerHelper()
            {
            }

            /// <summary>The game's players, ids 0..7 (not the System player).</summary>
            public IList<Player> Players
            {
                get
                {
                    AllPlayersList();
                    return s_Players.AsReadOnly();
                }
            }

            public Player GetPlayer(int playerId)
            {
                foreach (var p in AllPlayersList())
                    if (p.id == playerId) return p;
                return null;
            }
        }

        public sealed class ControllerHelper
        {
            internal ControllerHelper()
            {
            }

            public Keyboard Keyboard => s_Keyboard ?? (s_Keyboard = new Keyboard());
        }

        public sealed class MappingHelper
        {
            internal MappingHelper()
            {
            }

            public InputAction GetAction(int actionId) => Array.Find(InputTable.Actions, a => a.id == actionId);
            public InputAction GetAction(string actionName) => Array.Find(InputTable.Actions, a => a.name == actionName);

            /// <summary>The action's id, or -1.</summary>
            public int GetActionId(string actionName) => GetAction(actionName)?.id ?? -1;
        }

        public sealed class ConfigHelper
        {
            internal ConfigHelper()
            {
            }

            public bool useXInput { get; set; } = true;
        }
    }
}

// Stands in for Rewired (the input library): a Player, its controllers and its controller maps.
// A player's action value is the strongest of: what the host or a test set on the player itself
// (SetButton / SetAxis / TapButton) and the keys held on the keyboard (when the player has it)
// that its enabled keyboard maps bind to the action. A player has no joysticks, so nothing vibrates.
// GetButtonDown / Up compare with the value at the end of the previous frame. Written for this
// project.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public sealed class Player
    {
        internal const int SystemPlayerId = 9999999;

        internal readonly ActionSource m_Device = new ActionSource();
        internal readonly List<ControllerMap> m_Maps = new List<ControllerMap>();
        internal bool m_HasKeyboard;
        readonly float[] m_Prev = new float[InputTable.Actions.Length];

        public int id { get; }
        public string name { get; }
        public string descriptiveName { get; set; }
        public ControllerHelper controllers { get; }

        internal Player(int id, string name, string descriptiveName)
        {
            this.id = id;
            this.name = name;
            this.descriptiveName = descriptiveName;
            controllers = new ControllerHelper(this);
            ResetToDefaults();
        }

        internal bool isSystem => id == SystemPlayerId;

        /// <summary>No controllers, nothing pressed, the default keyboard maps and keyboard assignment.</summary>
        internal void ResetToDefaults()
        {
            m_Device.Clear();
            m_Maps.Clear();
            m_HasKeyboard = !isSystem && InputTable.HasKeyboardAtStart(id);
            if (!isSystem) m_Maps.AddRange(InputTable.CreateKeyboardMaps());
        }

        // ---------------------------------------------------------------- reading input

        internal float Value(InputAction action)
        {
            if (action == null) return 0f;
            float v = m_Device.Get(action.id);
            var keyboard = ReInput.s_Keyboard;
            if (m_HasKeyboard && keyboard != null && keyboard.enabled)
            {
                bool pos = false, neg = false;
                foreach (var map in m_Maps)
                {
                    if (map.controllerType != ControllerType.Keyboard || !map.enabled) continue;
                    if (map.Drives(action.id, keyboard, out bool p, out bool n))
                    {
                        pos |= p;
                        neg |= n;
                    }
                }
                v = Stronger(v, (pos ? 1f : 0f) - (neg ? 1f : 0f));
            }
            return v;
        }

        static float Stronger(float a, float b) => Math.Abs(b) > Math.Abs(a) ? b : a;

        float Prev(InputAction action) => action == null ? 0f : m_Prev[action.m_Index];

        internal void EndFrame()
        {
            foreach (var a in InputTable.Actions) m_Prev[a.m_Index] = Value(a);
            m_Device.EndFrame();
        }

        static InputAction Action(string actionName) => ReInput.ActionForGame(actionName);

        public bool GetButton(string actionName) => Value(Action(actionName)) > 0f;
        public bool GetButtonDown(string actionName) => Down(Action(actionName));
        public bool GetButtonUp(string actionName) => Up(Action(actionName));

        public float GetAxis(string actionName) => Value(Action(actionName));
        public float GetAxisPrev(string actionName) => Prev(Action(actionName));
        public Vector2 GetAxis2D(string xAxisActionName, string yAxisActionName) => new Vector2(GetAxis(xAxisActionName), GetAxis(yAxisActionName));

        bool Down(InputAction a) => Value(a) > 0f && !(Prev(a) > 0f);
        bool Up(InputAction a) => !(Value(a) > 0f) && Prev(a) > 0f;

        /// <summary>True while any button action is held.</summary>
        public bool GetAnyButton()
        {
            foreach (var a in InputTable.Actions)
                if (a.type == InputActionType.Button && Value(a) > 0f) return true;
            return false;
        }

        /// <summary>True in the frame any button action went down.</summary>
        public bool GetAnyButtonDown()
        {
            foreach (var a in InputTable.Actions)
                if (a.type == InputActionType.Button && Down(a)) return true;
            return false;
        }

        // ---------------------------------------------------------------- vibration

        /// <summary>Would set a motor on the player's joysticks; it has none.</summary>
        public void SetVibration(int motorIndex, float motorLevel, float duration) { }

        public void StopVibration() { }

        // ---------------------------------------------------------------- the host's side

        /// <summary>Holds a button action down or lets it go on this player directly (host and tests).</summary>
        public void SetButton(string actionName, bool down) => m_Device.Set(ReInput.ActionIdForHost(actionName), down ? 1f : 0f);

        /// <summary>Moves an axis action on this player directly, -1..1 (host and tests).</summary>
        public void SetAxis(string actionName, float value) => m_Device.Set(ReInput.ActionIdForHost(actionName), value);

        /// <summary>Holds a button action for the next `frames` frames, then lets it go.</summary>
        public void TapButton(string actionName, int frames = 1) => m_Device.Tap(ReInput.ActionIdForHost(actionName), frames);

        public override string ToString() => name;

        // ---------------------------------------------------------------- controllers

        public sealed class ControllerHelper
        {
            readonly Player m_Player;

            internal ControllerHelper(Player player)
            {
                m_Player = player;
                maps = new MapHelper(player);
            }

            public MapHelper maps { get; }

            /// <summary>Whether the player has the keyboard (several players may share it).</summary>
            public bool hasKeyboard
            {
                get { return m_Player.m_HasKeyboard; }
                set { m_Player.m_HasKeyboard = value; }
            }

            public IList<Joystick> Joysticks => Array.Empty<Joystick>();
            public int joystickCount => 0;

            // ---------------------------------------------------------------- maps

            public sealed class MapHelper
            {
                readonly Player m_Player;

                internal MapHelper(Player player)
                {
                    m_Player = player;
                }

                List<ControllerMap> Maps => m_Player.m_Maps;

                public IEnumerable<ControllerMap> GetAllMaps() => Maps.ToArray();
                public IEnumerable<ControllerMap> GetAllMaps(ControllerType controllerType) => Maps.FindAll(m => m.controllerType == controllerType);

                /// <summary>Adds the map for that controller, replacing the map of the same category and layout.</summary>
                public void AddMap(ControllerType controllerType, int controllerId, ControllerMap map)
                {
                    if (map == null) return;
                    if (map.controllerType != controllerType)
                    {
                        Debug.LogError("Rewired: a " + map.controllerType + " map cannot be added for a " + controllerType + ".");
                        return;
                    }
                    RemoveMap(controllerType, controllerId, map.categoryId, map.layoutId);
                    Maps.Remove(map);
                    map.controllerId = controllerId;
                    Maps.Add(map);
                }

                public bool RemoveMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId) =>
                    Maps.RemoveAll(m => m.controllerType == controllerType && m.controllerId == controllerId && m.categoryId == categoryId && m.layoutId == layoutId) > 0;

                /// <summary>Replaces every map of that controller type with the defaults from the table.</summary>
                public void LoadDefaultMaps(ControllerType controllerType)
                {
                    Maps.RemoveAll(m => m.controllerType == controllerType);
                    if (controllerType == ControllerType.Keyboard && !m_Player.isSystem) Maps.AddRange(InputTable.CreateKeyboardMaps());
                }

                public void SetMapsEnabled(bool state, int categoryId)
                {
                    foreach (var m in Maps)
                        if (m.categoryId == categoryId) m.enabled = state;
                }
            }
        }
    }
}

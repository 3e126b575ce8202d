// Stands in for Rewired (the input library): a Player, its controllers and its controller maps.
// A player's action value is the strongest of: what the host or a test set on the player itself
// (SetButton / SetAxis / TapButton), what is set on the joysticks assigned to it, and the keys held
// on the keyboard (when the player has it) that its enabled keyboard maps bind to the action.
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
        internal readonly List<Joystick> m_Joysticks = new List<Joystick>();
        internal bool m_HasKeyboard;
        readonly float[] m_Prev = new float[InputTable.Actions.Length];

        public int id { get; }
        public string name { get; }
        public string descriptiveName { get; set; }
        public bool isPlaying { get; set; } = true;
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
            m_Joysticks.Clear();
            m_Maps.Clear();
            isPlaying = true;
            m_HasKeyboard = !isSystem && InputTable.HasKeyboardAtStart(id);
            if (!isSystem) m_Maps.AddRange(InputTable.CreateKeyboardMaps());
        }

        // ---------------------------------------------------------------- reading input

        internal float Value(InputAction action)
        {
            if (action == null) return 0f;
            float v = m_Device.Get(action.id);
            foreach (var j in m_Joysticks)
                if (j.isConnected && j.enabled) v = Stronger(v, j.m_Source.Get(action.id));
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
        static InputAction Action(int actionId) => ReInput.ActionForGame(actionId);

        public bool GetButton(string actionName) => Value(Action(actionName)) > 0f;
        public bool GetButton(int actionId) => Value(Action(actionId)) > 0f;
        public bool GetButtonDown(string actionName) => Down(Action(actionName));
        public bool GetButtonDown(int actionId) => Down(Action(actionId));
        public bool GetButtonUp(string actionName) => Up(Action(actionName));
        public bool GetButtonUp(int actionId) => Up(Action(actionId));
        public bool GetButtonPrev(string actionName) => Prev(Action(actionName)) > 0f;
        public bool GetNegativeButton(string actionName) => Value(Action(actionName)) < 0f;
        public bool GetNegativeButtonDown(string actionName)
        {
            var a = Action(actionName);
            return Value(a) < 0f && !(Prev(a) < 0f);
        }

        public float GetAxis(string actionName) => Value(Action(actionName));
        public float GetAxis(int actionId) => Value(Action(actionId));
        public float GetAxisRaw(string actionName) => Value(Action(actionName));
        public float GetAxisRaw(int actionId) => Value(Action(actionId));
        public float GetAxisPrev(string actionName) => Prev(Action(actionName));
        public Vector2 GetAxis2D(string xAxisActionName, string yAxisActionName) => new Vector2(GetAxis(xAxisActionName), GetAxis(yAxisActionName));
        public Vector2 GetAxis2D(int xAxisActionId, int yAxisActionId) => new Vector2(GetAxis(xAxisActionId), GetAxis(yAxisActionId));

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

        /// <summary>Sets a motor on every joystick the player has.</summary>
        public void SetVibration(int motorIndex, float motorLevel, float duration)
        {
            foreach (var j in m_Joysticks) j.SetVibration(motorIndex, motorLevel, duration);
        }

        public void SetVibration(int motorIndex, float motorLevel) => SetVibration(motorIndex, motorLevel, 0f);

        public void StopVibration()
        {
            foreach (var j in m_Joysticks) j.StopVibration();
        }

        // ---------------------------------------------------------------- the host's side

        /// <summary>Holds a button action down or lets it go on this player directly (host and tests).</summary>
        public void SetButton(string actionName, bool down) => m_Device.Set(ReInput.ActionIdForHost(actionName), down ? 1f : 0f);

        /// <summary>Moves an axis action on this player directly, -1..1 (host and tests).</summary>
        public void SetAxis(string actionName, float value) => m_Device.Set(ReInput.ActionIdForHost(actionName), value);

        /// <summary>Holds a button action for the next `frames` frames, then lets it go.</summary>
        public void TapButton(string actionName, int frames = 1) => m_Device.Tap(ReInput.ActionIdForHost(actionName), frames);

        /// <summary>Lets go of everything set on this player directly.</summary>
        public void ReleaseAll() => m_Device.Clear();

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

            public bool hasMouse => false;
            public Keyboard Keyboard => m_Player.m_HasKeyboard ? ReInput.controllers.Keyboard : null;
            public IList<Joystick> Joysticks => m_Player.m_Joysticks.AsReadOnly();
            public int joystickCount => m_Player.m_Joysticks.Count;
            public int controllerCount => joystickCount + (hasKeyboard ? 1 : 0);

            public IEnumerable<Controller> Controllers
            {
                get
                {
                    var list = new List<Controller>();
                    if (hasKeyboard) list.Add(ReInput.controllers.Keyboard);
                    list.AddRange(m_Player.m_Joysticks);
                    return list;
                }
            }

            public bool ContainsController(Controller controller)
            {
                if (controller == null) return false;
                if (controller is Keyboard) return hasKeyboard;
                return controller is Joystick j && m_Player.m_Joysticks.Contains(j);
            }

            public bool ContainsController(ControllerType controllerType, int controllerId) => ContainsController(ReInput.controllers.GetController(controllerType, controllerId));

            public void AddController(Controller controller, bool removeFromOtherPlayers)
            {
                if (controller == null || !controller.isConnected) return;
                if (removeFromOtherPlayers)
                    foreach (var p in ReInput.players.AllPlayers)
                        if (p != m_Player) p.controllers.RemoveController(controller);
                if (controller is Keyboard) hasKeyboard = true;
                else if (controller is Joystick j && !m_Player.m_Joysticks.Contains(j)) m_Player.m_Joysticks.Add(j);
            }

            public void AddController(ControllerType controllerType, int controllerId, bool removeFromOtherPlayers) =>
                AddController(ReInput.controllers.GetController(controllerType, controllerId), removeFromOtherPlayers);

            public bool RemoveController(Controller controller)
            {
                if (!ContainsController(controller)) return false;
                if (controller is Keyboard) hasKeyboard = false;
                else m_Player.m_Joysticks.Remove((Joystick)controller);
                return true;
            }

            public bool RemoveController(ControllerType controllerType, int controllerId) =>
                RemoveController(ReInput.controllers.GetController(controllerType, controllerId));

            public void ClearAllControllers()
            {
                hasKeyboard = false;
                m_Player.m_Joysticks.Clear();
            }

            public void ClearControllersOfType(ControllerType controllerType)
            {
                if (controllerType == ControllerType.Keyboard) hasKeyboard = false;
                else if (controllerType == ControllerType.Joystick) m_Player.m_Joysticks.Clear();
            }

            public Controller GetController(ControllerType controllerType, int controllerId)
            {
                var c = ReInput.controllers.GetController(controllerType, controllerId);
                return ContainsController(c) ? c : null;
            }

            /// <summary>The player's controller that last had input, or null.</summary>
            public Controller GetLastActiveController()
            {
                Controller best = null;
                foreach (var c in Controllers)
                    if (c.m_LastActiveSeq > 0 && (best == null || c.m_LastActiveSeq > best.m_LastActiveSeq)) best = c;
                return best;
            }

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

                public IList<ControllerMap> GetMaps(ControllerType controllerType, int controllerId) =>
                    Maps.FindAll(m => m.controllerType == controllerType && m.controllerId == controllerId);

                public ControllerMap GetMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId) =>
                    Maps.Find(m => m.controllerType == controllerType && m.controllerId == controllerId && m.categoryId == categoryId && m.layoutId == layoutId);

                public ControllerMap GetMap(Controller controller, int categoryId, int layoutId) =>
                    controller == null ? null : GetMap(controller.type, controller.id, categoryId, layoutId);

                public ControllerMap GetMap(int mapId) => Maps.Find(m => m.id == mapId);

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

                public void AddMap(Controller controller, ControllerMap map)
                {
                    if (controller != null) AddMap(controller.type, controller.id, map);
                }

                public bool RemoveMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId) =>
                    Maps.RemoveAll(m => m.controllerType == controllerType && m.controllerId == controllerId && m.categoryId == categoryId && m.layoutId == layoutId) > 0;

                public void ClearMaps(ControllerType controllerType, bool userAssignableOnly) => Maps.RemoveAll(m => m.controllerType == controllerType);

                /// <summary>Replaces every map of that controller type with the defaults from the table.</summary>
                public void LoadDefaultMaps(ControllerType controllerType)
                {
                    Maps.RemoveAll(m => m.controllerType == controllerType);
                    if (controllerType == ControllerType.Keyboard && !m_Player.isSystem) Maps.AddRange(InputTable.CreateKeyboardMaps());
                }

                /// <summary>Loads one default map from the table (replacing the player's map of that category and layout).</summary>
                public void LoadMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId)
                {
                    if (controllerType != ControllerType.Keyboard) return;
                    var map = InputTable.CreateKeyboardMap(categoryId, layoutId);
                    if (map != null) AddMap(controllerType, controllerId, map);
                }

                public void SetMapsEnabled(bool state, int categoryId)
                {
                    foreach (var m in Maps)
                        if (m.categoryId == categoryId) m.enabled = state;
                }

                public void SetMapsEnabled(bool state, ControllerType controllerType, int categoryId)
                {
                    foreach (var m in Maps)
                        if (m.controllerType == controllerType && m.categoryId == categoryId) m.enabled = state;
                }

                public void SetAllMapsEnabled(bool state)
                {
                    foreach (var m in Maps) m.enabled = state;
                }

                public IEnumerable<ActionElementMap> ElementMapsWithAction(string actionName, bool skipDisabledMaps) =>
                    Find(null, ReInput.mapping.GetActionId(actionName), skipDisabledMaps);

                public IEnumerable<ActionElementMap> ElementMapsWithAction(int actionId, bool skipDisabledMaps) =>
                    Find(null, actionId, skipDisabledMaps);

                public IEnumerable<ActionElementMap> ElementMapsWithAction(ControllerType controllerType, string actionName, bool skipDisabledMaps) =>
                    Find(controllerType, ReInput.mapping.GetActionId(actionName), skipDisabledMaps);

                public ActionElementMap GetFirstElementMapWithAction(string actionName, bool skipDisabledMaps) =>
                    First(Find(null, ReInput.mapping.GetActionId(actionName), skipDisabledMaps));

                public ActionElementMap GetFirstElementMapWithAction(int actionId, bool skipDisabledMaps) =>
                    First(Find(null, actionId, skipDisabledMaps));

                public ActionElementMap GetFirstElementMapWithAction(ControllerType controllerType, string actionName, bool skipDisabledMaps) =>
                    First(Find(controllerType, ReInput.mapping.GetActionId(actionName), skipDisabledMaps));

                public ActionElementMap GetFirstElementMapWithAction(ControllerType controllerType, int actionId, bool skipDisabledMaps) =>
                    First(Find(controllerType, actionId, skipDisabledMaps));

                public ActionElementMap GetFirstElementMapWithAction(Controller controller, string actionName, bool skipDisabledMaps) =>
                    controller == null ? null : First(Find(controller.type, ReInput.mapping.GetActionId(actionName), skipDisabledMaps, controller.id));

                public ActionElementMap GetFirstElementMapWithAction(Controller controller, int actionId, bool skipDisabledMaps) =>
                    controller == null ? null : First(Find(controller.type, actionId, skipDisabledMaps, controller.id));

                List<ActionElementMap> Find(ControllerType? controllerType, int actionId, bool skipDisabledMaps, int controllerId = -1)
                {
                    var found = new List<ActionElementMap>();
                    foreach (var m in Maps)
                    {
                        if (controllerType.HasValue && m.controllerType != controllerType.Value) continue;
                        if (controllerId >= 0 && m.controllerId != controllerId) continue;
                        if (skipDisabledMaps && !m.enabled) continue;
                        foreach (var e in m.m_Elements)
                            if (e.actionId == actionId) found.Add(e);
                    }
                    return found;
                }

                static ActionElementMap First(List<ActionElementMap> list) => list.Count > 0 ? list[0] : null;
            }
        }
    }
}

// Stands in for Rewired (the input library): the actions, controller maps and action element
// maps, and the one small table of actions and default keyboard maps the game's input uses.
// Written for this project.
using System;
using System.Collections.Generic;

namespace Rewired
{
    public enum Pole
    {
        Positive = 0,
        Negative = 1
    }

    public enum InputActionType
    {
        Axis = 0,
        Button = 1
    }

    public sealed class InputAction
    {
        internal readonly int m_Index;

        public int id { get; }
        public string name { get; }
        public string descriptiveName { get; }
        public InputActionType type { get; }

        internal InputAction(int index, int id, string name, string descriptiveName, InputActionType type)
        {
            m_Index = index;
            this.id = id;
            this.name = name;
            this.descriptiveName = descriptiveName;
            this.type = type;
        }

        public override string ToString() => name;
    }

    /// <summary>One binding in a map: a keyboard key drives an action, toward one pole.</summary>
    public sealed class ActionElementMap
    {
        static int s_NextId;

        public int id { get; }
        public int actionId { get; internal set; }
        public Pole axisContribution { get; internal set; }
        /// <summary>The key; changing it rebinds the action at once.</summary>
        public KeyboardKeyCode keyCode { get; set; }
        public ModifierKeyFlags modifierKeyFlags { get; set; }
        public bool enabled { get; set; } = true;
        public ControllerMap controllerMap { get; internal set; }

        /// <summary>
        /// Element maps here bind only a keyboard key to an action and pole, unlike Rewired, whose
        /// element maps can also bind mouse and joystick elements by their element identifier.
        /// </summary>
        internal ActionElementMap(int actionId, Pole axisContribution, KeyboardKeyCode keyCode)
        {
            id = s_NextId++;
            this.actionId = actionId;
            this.axisContribution = axisContribution;
            this.keyCode = keyCode;
        }

        internal static void ResetIds() => s_NextId = 0;

        public override string ToString() => $"{ReInput.mapping.GetAction(actionId)?.name} {axisContribution}: {keyCode}";
    }

    /// <summary>A player's map for one controller in one category and layout.</summary>
    public sealed class ControllerMap
    {
        static int s_NextId;
        internal readonly List<ActionElementMap> m_Elements = new List<ActionElementMap>();

        public int id { get; }
        public int categoryId { get; }
        public int layoutId { get; }
        public string name { get; }
        public ControllerType controllerType { get; }
        public int controllerId { get; internal set; }
        /// <summary>Only enabled maps give input.</summary>
        public bool enabled { get; set; } = true;

        internal ControllerMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId, string name)
        {
            id = s_NextId++;
            this.controllerType = controllerType;
            this.controllerId = controllerId;
            this.categoryId = categoryId;
            this.layoutId = layoutId;
            this.name = name;
        }

        internal static void ResetIds() => s_NextId = 0;

        public IEnumerable<ActionElementMap> AllMaps => m_Elements.ToArray();

        public ActionElementMap GetFirstElementMapWithAction(int actionId) => m_Elements.Find(e => e.actionId == actionId);
        public ActionElementMap GetFirstElementMapWithAction(string actionName) => GetFirstElementMapWithAction(ReInput.mapping.GetActionId(actionName));

        public bool CreateElementMap(int actionId, Pole axisContribution, KeyboardKeyCode keyCode, ModifierKeyFlags modifierKeyFlags)
        {
            if (ReInput.mapping.GetAction(actionId) == null || keyCode == KeyboardKeyCode.None) return false;
            var e = new ActionElementMap(actionId, axisContribution, keyCode) { modifierKeyFlags = modifierKeyFlags, controllerMap = this };
            m_Elements.Add(e);
            return true;
        }

        internal bool Drives(int actionId, Keyboard keyboard, out bool positive, out bool negative)
        {
            positive = negative = false;
            foreach (var e in m_Elements)
            {
                if (e.actionId != actionId || !e.enabled || !keyboard.GetKey(e.keyCode)) continue;
                if (e.axisContribution == Pole.Positive) positive = true;
                else negative = true;
            }
            return positive || negative;
        }

        public override string ToString() => $"{name} ({controllerType}, category {categoryId}, layout {layoutId})";
    }

    /// <summary>
    /// The one table of the game's input: its actions (ids as the game's settings code numbers
    /// them) and the default keyboard maps every player starts with. Keyboard One (category 2)
    /// plays with WASD, Keyboard Two (category 4) with the arrow keys, and Keyboard UI (category 7)
    /// works the menus with the arrows, Return and Escape.
    /// </summary>
    internal static class InputTable
    {
        internal static readonly InputAction[] Actions =
        {
            new InputAction(0, 0, "MoveHorizontal", "Move Horizontal", InputActionType.Axis),
            new InputAction(1, 1, "MoveVertical", "Move Vertical", InputActionType.Axis),
            new InputAction(2, 2, "Dash", "Dash", InputActionType.Button),
            new InputAction(3, 3, "Swipe", "Swipe", InputActionType.Button),
            new InputAction(4, 4, "Throw", "Throw", InputActionType.Button),
            new InputAction(5, 5, "Back", "Back", InputActionType.Button),
            new InputAction(6, 6, "AimHorizontal", "Aim Horizontal", InputActionType.Axis),
            new InputAction(7, 7, "AimVertical", "Aim Vertical", InputActionType.Axis),
            new InputAction(8, 8, "Wave", "Wave", InputActionType.Button),
            new InputAction(9, 9, "Pause", "Pause", InputActionType.Button),
            new InputAction(10, 16, "UIHorizontal", "UI Horizontal", InputActionType.Axis),
            new InputAction(11, 17, "UIVertical", "UI Vertical", InputActionType.Axis),
            new InputAction(12, 18, "UISubmit", "UI Submit", InputActionType.Button),
            new InputAction(13, 19, "UICancel", "UI Cancel", InputActionType.Button),
            new InputAction(14, 23, "UIRestore", "UI Restore", InputActionType.Button),
            new InputAction(15, 24, "UITabLeft", "UI Tab Left", InputActionType.Button),
            new InputAction(16, 25, "UITabRight", "UI Tab Right", InputActionType.Button),
        };

        internal static readonly (int category, string name)[] KeyboardCategories =
        {
            (2, "Keyboard One"),
            (4, "Keyboard Two"),
            (7, "Keyboard UI"),
        };

        internal static readonly (int category, string action, KeyboardKeyCode key, Pole pole)[] KeyboardBindings =
        {
            (2, "MoveHorizontal", KeyboardKeyCode.D, Pole.Positive),
            (2, "MoveHorizontal", KeyboardKeyCode.A, Pole.Negative),
            (2, "MoveVertical", KeyboardKeyCode.W, Pole.Positive),
            (2, "MoveVertical", KeyboardKeyCode.S, Pole.Negative),
            (2, "Dash", KeyboardKeyCode.Space, Pole.Positive),
            (2, "Swipe", KeyboardKeyCode.K, Pole.Positive),
            (2, "Throw", KeyboardKeyCode.J, Pole.Positive),
            (2, "Back", KeyboardKeyCode.Escape, Pole.Positive),
            (2, "Wave", KeyboardKeyCode.E, Pole.Positive),
            (2, "Pause", KeyboardKeyCode.Escape, Pole.Positive),
            (2, "UIHorizontal", KeyboardKeyCode.D, Pole.Positive),
            (2, "UIHorizontal", KeyboardKeyCode.A, Pole.Negative),
            (2, "UIVertical", KeyboardKeyCode.W, Pole.Positive),
            (2, "UIVertical", KeyboardKeyCode.S, Pole.Negative),
            (2, "UISubmit", KeyboardKeyCode.Space, Pole.Positive),
            (2, "UICancel", KeyboardKeyCode.Escape, Pole.Positive),
            (2, "UITabLeft", KeyboardKeyCode.Q, Pole.Positive),
            (2, "UITabRight", KeyboardKeyCode.K, Pole.Positive),
            (2, "UIRestore", KeyboardKeyCode.J, Pole.Positive),

            (4, "MoveHorizontal", KeyboardKeyCode.RightArrow, Pole.Positive),
            (4, "MoveHorizontal", KeyboardKeyCode.LeftArrow, Pole.Negative),
            (4, "MoveVertical", KeyboardKeyCode.UpArrow, Pole.Positive),
            (4, "MoveVertical", KeyboardKeyCode.DownArrow, Pole.Negative),
            (4, "Dash", KeyboardKeyCode.RightShift, Pole.Positive),
            (4, "Swipe", KeyboardKeyCode.Period, Pole.Positive),
            (4, "Throw", KeyboardKeyCode.Comma, Pole.Positive),
            (4, "Back", KeyboardKeyCode.Backspace, Pole.Positive),
            (4, "Wave", KeyboardKeyCode.Slash, Pole.Positive),
            (4, "Pause", KeyboardKeyCode.Backspace, Pole.Positive),
            (4, "UIHorizontal", KeyboardKeyCode.RightArrow, Pole.Positive),
            (4, "UIHorizontal", KeyboardKeyCode.LeftArrow, Pole.Negative),
            (4, "UIVertical", KeyboardKeyCode.UpArrow, Pole.Positive),
            (4, "UIVertical", KeyboardKeyCode.DownArrow, Pole.Negative),
            (4, "UISubmit", KeyboardKeyCode.RightShift, Pole.Positive),
            (4, "UICancel", KeyboardKeyCode.Backspace, Pole.Positive),
            (4, "UITabLeft", KeyboardKeyCode.L, Pole.Positive),
            (4, "UITabRight", KeyboardKeyCode.Period, Pole.Positive),
            (4, "UIRestore", KeyboardKeyCode.Comma, Pole.Positive),

            (7, "UIHorizontal", KeyboardKeyCode.RightArrow, Pole.Positive),
            (7, "UIHorizontal", KeyboardKeyCode.LeftArrow, Pole.Negative),
            (7, "UIVertical", KeyboardKeyCode.UpArrow, Pole.Positive),
            (7, "UIVertical", KeyboardKeyCode.DownArrow, Pole.Negative),
            (7, "UISubmit", KeyboardKeyCode.Return, Pole.Positive),
            (7, "UICancel", KeyboardKeyCode.Escape, Pole.Positive),
        };

        /// <summary>Players that have the keyboard when they are created (or after ReInput.Reset).</summary>
        internal static bool HasKeyboardAtStart(int playerId) => playerId == 0;

        /// <summary>A fresh copy of the default keyboard map of one category, or null if there is none.</summary>
        internal static ControllerMap CreateKeyboardMap(int categoryId, int layoutId)
        {
            if (layoutId != 0) return null;
            foreach (var c in KeyboardCategories)
            {
                if (c.category != categoryId) continue;
                var map = new ControllerMap(ControllerType.Keyboard, 0, c.category, 0, c.name);
                foreach (var b in KeyboardBindings)
                    if (b.category == categoryId)
                        map.CreateElementMap(ReInput.mapping.GetActionId(b.action), b.pole, b.key, ModifierKeyFlags.None);
                return map;
            }
            return null;
        }

        internal static List<ControllerMap> CreateKeyboardMaps()
        {
            var maps = new List<ControllerMap>();
            foreach (var c in KeyboardCategories) maps.Add(CreateKeyboardMap(c.category, 0));
            return maps;
        }
    }
}

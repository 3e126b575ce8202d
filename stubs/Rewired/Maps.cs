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

    public enum AxisRange
    {
        Full = 0,
        Positive = 1,
        Negative = 2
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

    /// <summary>What to bind in a map: a key, the action, and the pole it drives.</summary>
    public struct ElementAssignment
    {
        public int elementMapId;
        public int actionId;
        public Pole axisContribution;
        public KeyboardKeyCode keyboardKey;
        public ModifierKeyFlags modifierKeyFlags;

        public ElementAssignment(KeyboardKeyCode keyboardKey, ModifierKeyFlags modifierKeyFlags, int actionId, Pole axisContribution)
            : this(keyboardKey, modifierKeyFlags, actionId, axisContribution, -1)
        {
        }

        public ElementAssignment(KeyboardKeyCode keyboardKey, ModifierKeyFlags modifierKeyFlags, int actionId, Pole axisContribution, int elementMapId)
        {
            this.keyboardKey = keyboardKey;
            this.modifierKeyFlags = modifierKeyFlags;
            this.actionId = actionId;
            this.axisContribution = axisContribution;
            this.elementMapId = elementMapId;
        }
    }

    /// <summary>One binding in a map: a keyboard key drives an action, toward one pole.</summary>
    public sealed class ActionElementMap
    {
        static int s_NextId;

        public int id { get; }
        public int actionId { get; internal set; }
        public Pole axisContribution { get; internal set; }
        public AxisRange axisRange => AxisRange.Full;
        public ControllerElementType elementType => ControllerElementType.Button;
        /// <summary>The key; changing it rebinds the action at once.</summary>
        public KeyboardKeyCode keyCode { get; set; }
        public KeyboardKeyCode keyboardKeyCode => keyCode;
        public ModifierKeyFlags modifierKeyFlags { get; set; }
        public bool enabled { get; set; } = true;
        public ControllerMap controllerMap { get; internal set; }
        public int elementIdentifierId => (int)keyCode;
        public string elementIdentifierName => Keyboard.GetKeyName(keyCode);
        public string actionDescriptiveName => ReInput.mapping.GetAction(actionId)?.descriptiveName;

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
        public IList<ActionElementMap> ButtonMaps => m_Elements.FindAll(e => e.elementType == ControllerElementType.Button);
        public IList<ActionElementMap> AxisMaps => m_Elements.FindAll(e => e.elementType == ControllerElementType.Axis);
        public int elementMapCount => m_Elements.Count;

        public bool ContainsAction(int actionId) => m_Elements.Exists(e => e.actionId == actionId);
        public bool ContainsAction(string actionName) => ContainsAction(ReInput.mapping.GetActionId(actionName));

        public ActionElementMap[] GetElementMapsWithAction(int actionId) => m_Elements.FindAll(e => e.actionId == actionId).ToArray();
        public ActionElementMap[] GetElementMapsWithAction(string actionName) => GetElementMapsWithAction(ReInput.mapping.GetActionId(actionName));
        public ActionElementMap GetFirstElementMapWithAction(int actionId) => m_Elements.Find(e => e.actionId == actionId);
        public ActionElementMap GetFirstElementMapWithAction(string actionName) => GetFirstElementMapWithAction(ReInput.mapping.GetActionId(actionName));
        public ActionElementMap GetElementMap(int elementMapId) => m_Elements.Find(e => e.id == elementMapId);

        public bool CreateElementMap(int actionId, Pole axisContribution, KeyboardKeyCode keyCode, ModifierKeyFlags modifierKeyFlags)
        {
            if (ReInput.mapping.GetAction(actionId) == null || keyCode == KeyboardKeyCode.None) return false;
            var e = new ActionElementMap(actionId, axisContribution, keyCode) { modifierKeyFlags = modifierKeyFlags, controllerMap = this };
            m_Elements.Add(e);
            return true;
        }

        /// <summary>Rebinds the element map the assignment names, or adds a new one when it names none.</summary>
        public bool ReplaceOrCreateElementMap(ElementAssignment assignment)
        {
            var existing = assignment.elementMapId >= 0 ? GetElementMap(assignment.elementMapId) : null;
            if (existing == null)
                return CreateElementMap(assignment.actionId, assignment.axisContribution, assignment.keyboardKey, assignment.modifierKeyFlags);
            if (ReInput.mapping.GetAction(assignment.actionId) == null) return false;
            existing.actionId = assignment.actionId;
            existing.axisContribution = assignment.axisContribution;
            existing.keyCode = assignment.keyboardKey;
            existing.modifierKeyFlags = assignment.modifierKeyFlags;
            return true;
        }

        public bool DeleteElementMap(int elementMapId) => m_Elements.RemoveAll(e => e.id == elementMapId) > 0;
        public bool DeleteElementMapsWithAction(int actionId) => m_Elements.RemoveAll(e => e.actionId == actionId) > 0;
        public bool DeleteElementMapsWithAction(string actionName) => DeleteElementMapsWithAction(ReInput.mapping.GetActionId(actionName));
        public void ClearElementMaps() => m_Elements.Clear();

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

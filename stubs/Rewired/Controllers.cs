// Stands in for Rewired (the input library): the controllers. One Keyboard whose key states the
// host and the tests set (SetKey / TapKey); no joystick is ever connected. Written for this project.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType
    {
        Keyboard = 0,
        Mouse = 1,
        Joystick = 2,
        Custom = 20
    }

    public enum ControllerElementType
    {
        Axis = 0,
        Button = 1
    }

    /// <summary>Modifier keys an element map may require. No modifiers are modelled here.</summary>
    [Flags]
    public enum ModifierKeyFlags
    {
        None = 0
    }

    /// <summary>Keyboard keys, numbered as the engine's KeyCode (saved bindings hold these numbers).</summary>
    public enum KeyboardKeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Clear = 12,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Quote = 39,
        Comma = 44,
        Minus = 45,
        Period = 46,
        Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59,
        Equals = 61,
        LeftBracket = 91,
        Backslash = 92,
        RightBracket = 93,
        BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266,
        KeypadDivide = 267,
        KeypadMultiply = 268,
        KeypadMinus = 269,
        KeypadPlus = 270,
        KeypadEnter = 271,
        KeypadEquals = 272,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Numlock = 300,
        CapsLock = 301,
        ScrollLock = 302,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        RightCommand = 309,
        LeftCommand = 310,
        LeftWindows = 311,
        RightWindows = 312,
        AltGr = 313,
        Print = 316,
        Menu = 319
    }

    /// <summary>What a poll of a controller found.</summary>
    public struct ControllerPollingInfo
    {
        public bool success { get; }
        public ControllerType controllerType { get; }
        public int controllerId { get; }
        public string controllerName { get; }
        public ControllerElementType elementType { get; }
        public int elementIdentifierId { get; }
        public string elementIdentifierName { get; }
        public KeyboardKeyCode keyboardKey { get; }

        internal ControllerPollingInfo(Controller controller, KeyboardKeyCode key)
        {
            success = true;
            controllerType = controller.type;
            controllerId = controller.id;
            controllerName = controller.name;
            elementType = ControllerElementType.Button;
            elementIdentifierId = (int)key;
            elementIdentifierName = Keyboard.GetKeyName(key);
            keyboardKey = key;
        }
    }

    public abstract class Controller
    {
        public int id { get; internal set; }
        public string name { get; set; }
        public string hardwareName { get; internal set; }
        public ControllerType type { get; internal set; }
        /// <summary>A disabled controller gives no input.</summary>
        public bool enabled { get; set; } = true;

        public override string ToString() => name;
    }

    public sealed class Keyboard : Controller
    {
        // Held keys in the order they went down, the keys held at the end of the previous frame,
        // and keys tapped by the host with the frames left until they are let go.
        readonly List<KeyboardKeyCode> m_Held = new List<KeyboardKeyCode>();
        readonly HashSet<KeyboardKeyCode> m_Prev = new HashSet<KeyboardKeyCode>();
        readonly Dictionary<KeyboardKeyCode, int> m_Taps = new Dictionary<KeyboardKeyCode, int>();

        internal Keyboard()
        {
            id = 0;
            name = hardwareName = "Keyboard";
            type = ControllerType.Keyboard;
        }

        public bool GetKey(KeyboardKeyCode key) => enabled && m_Held.Contains(key);
        public bool GetKeyDown(KeyboardKeyCode key) => GetKey(key) && !m_Prev.Contains(key);

        /// <summary>The first key that went down this frame.</summary>
        public ControllerPollingInfo PollForFirstKeyDown()
        {
            if (enabled)
                foreach (var k in m_Held)
                    if (!m_Prev.Contains(k)) return new ControllerPollingInfo(this, k);
            return default;
        }

        /// <summary>A readable name for a key ("A", "Space", "Left Arrow", "1").</summary>
        public static string GetKeyName(KeyboardKeyCode key)
        {
            string s = key.ToString();
            if (key >= KeyboardKeyCode.Alpha0 && key <= KeyboardKeyCode.Alpha9) return s.Substring(5);
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (i > 0 && (char.IsUpper(s[i]) || char.IsDigit(s[i]) && !char.IsDigit(s[i - 1]))) sb.Append(' ');
                sb.Append(s[i]);
            }
            return sb.ToString();
        }

        // ---------------------------------------------------------------- the host's side

        /// <summary>Holds a key down or lets it go (host and tests).</summary>
        public void SetKey(KeyboardKeyCode key, bool down)
        {
            if (key == KeyboardKeyCode.None) return;
            m_Taps.Remove(key);
            if (down)
            {
                if (!m_Held.Contains(key)) m_Held.Add(key);
            }
            else m_Held.Remove(key);
        }

        /// <summary>Holds a key for the next `frames` frames, then lets it go (a typed key).</summary>
        public void TapKey(KeyboardKeyCode key, int frames = 1)
        {
            SetKey(key, true);
            if (key != KeyboardKeyCode.None) m_Taps[key] = Math.Max(1, frames);
        }

        internal void EndFrame()
        {
            m_Prev.Clear();
            foreach (var k in m_Held) m_Prev.Add(k);
            if (m_Taps.Count == 0) return;
            foreach (var k in new List<KeyboardKeyCode>(m_Taps.Keys))
            {
                if (--m_Taps[k] > 0) continue;
                m_Taps.Remove(k);
                m_Held.Remove(k);
            }
        }
    }

    /// <summary>A gamepad. None is connected here, so no player has one.</summary>
    public sealed class Joystick : Controller
    {
        public Guid hardwareTypeGuid { get; set; }
    }

    /// <summary>Button and axis values by action id, as a device sets them, with last frame's values.</summary>
    internal sealed class ActionSource
    {
        readonly Dictionary<int, float> m_Values = new Dictionary<int, float>();
        readonly Dictionary<int, float> m_Prev = new Dictionary<int, float>();
        readonly Dictionary<int, int> m_Taps = new Dictionary<int, int>();

        internal float Get(int actionId) => m_Values.TryGetValue(actionId, out var v) ? v : 0f;

        internal void Set(int actionId, float value)
        {
            m_Taps.Remove(actionId);
            value = Mathf.Clamp(value, -1f, 1f);
            if (value == 0f) m_Values.Remove(actionId);
            else m_Values[actionId] = value;
        }

        internal void Tap(int actionId, int frames)
        {
            m_Values[actionId] = 1f;
            m_Taps[actionId] = Math.Max(1, frames);
        }

        internal void Clear()
        {
            m_Values.Clear();
            m_Taps.Clear();
        }

        internal void EndFrame()
        {
            m_Prev.Clear();
            foreach (var kv in m_Values) m_Prev[kv.Key] = kv.Value;
            if (m_Taps.Count == 0) return;
            foreach (var id in new List<int>(m_Taps.Keys))
            {
                if (--m_Taps[id] > 0) continue;
                m_Taps.Remove(id);
                m_Values.Remove(id);
            }
        }
    }
}

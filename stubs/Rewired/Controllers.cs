// Stands in for Rewired (the input library): the controllers. One Keyboard whose key states the
// host and the tests set (SetKey / TapKey), and virtual joysticks that they connect
// (ReInput.controllers.AddVirtualJoystick) and press by action name; a joystick records the
// vibration calls made on it. Written for this project.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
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

    public sealed class ControllerStatusChangedEventArgs : EventArgs
    {
        public string name { get; }
        public int controllerId { get; }
        public ControllerType controllerType { get; }
        public Controller controller { get; }

        internal ControllerStatusChangedEventArgs(Controller controller)
        {
            this.controller = controller;
            name = controller.name;
            controllerId = controller.id;
            controllerType = controller.type;
        }
    }

    public abstract class Controller
    {
        internal int m_LastActiveSeq;

        public int id { get; internal set; }
        public string name { get; set; }
        public string hardwareName { get; internal set; }
        public ControllerType type { get; internal set; }
        public bool isConnected { get; internal set; } = true;
        /// <summary>A disabled controller gives no input.</summary>
        public bool enabled { get; set; } = true;

        public abstract bool GetAnyButton();
        public abstract bool GetAnyButtonDown();
        public abstract bool GetAnyButtonUp();

        internal abstract void EndFrame();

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
        public bool GetKeyUp(KeyboardKeyCode key) => enabled && !m_Held.Contains(key) && m_Prev.Contains(key);

        public override bool GetAnyButton() => enabled && m_Held.Count > 0;

        public override bool GetAnyButtonDown()
        {
            if (!enabled) return false;
            foreach (var k in m_Held)
                if (!m_Prev.Contains(k)) return true;
            return false;
        }

        public override bool GetAnyButtonUp()
        {
            if (!enabled) return false;
            foreach (var k in m_Prev)
                if (!m_Held.Contains(k)) return true;
            return false;
        }

        /// <summary>The first held key (in the order they went down).</summary>
        public ControllerPollingInfo PollForFirstKey()
        {
            if (enabled && m_Held.Count > 0) return new ControllerPollingInfo(this, m_Held[0]);
            return default;
        }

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
                ReInput.NoteActive(this);
            }
            else m_Held.Remove(key);
        }

        /// <summary>Holds a key for the next `frames` frames, then lets it go (a typed key).</summary>
        public void TapKey(KeyboardKeyCode key, int frames = 1)
        {
            SetKey(key, true);
            if (key != KeyboardKeyCode.None) m_Taps[key] = Math.Max(1, frames);
        }

        /// <summary>Lets every key go.</summary>
        public void ReleaseAllKeys()
        {
            m_Held.Clear();
            m_Taps.Clear();
        }

        internal override void EndFrame()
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

    /// <summary>One vibration call made on a joystick (motorIndex -1 with level 0: StopVibration).</summary>
    public struct VibrationCall
    {
        public int motorIndex;
        public float motorLevel;
        public float duration;
        public float time;
    }

    /// <summary>
    /// A virtual gamepad. It has no elements: the host and the tests press its buttons and move its
    /// axes by action name (SetButton / SetAxis / TapButton), and those values reach whichever
    /// players the joystick is assigned to.
    /// </summary>
    public sealed class Joystick : Controller
    {
        internal readonly ActionSource m_Source = new ActionSource();
        readonly float[] m_MotorLevel = new float[2];
        readonly float[] m_MotorEnd = new float[2];
        readonly List<VibrationCall> m_VibrationCalls = new List<VibrationCall>();

        internal Joystick(int id, string hardwareName)
        {
            this.id = id;
            this.hardwareName = hardwareName;
            name = hardwareName;
            type = ControllerType.Joystick;
            using (var md5 = MD5.Create())
                hardwareTypeGuid = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(hardwareName)));
        }

        /// <summary>The same for every joystick of one hardware name.</summary>
        public Guid hardwareTypeGuid { get; set; }
        public bool supportsVibration { get; set; } = true;
        public int vibrationMotorCount => m_MotorLevel.Length;

        public override bool GetAnyButton() => enabled && m_Source.AnyButton();
        public override bool GetAnyButtonDown() => enabled && m_Source.AnyButtonDown();
        public override bool GetAnyButtonUp() => enabled && m_Source.AnyButtonUp();

        // ---------------------------------------------------------------- vibration

        public void SetVibration(int motorIndex, float motorLevel) => SetVibration(motorIndex, motorLevel, 0f, false);
        public void SetVibration(int motorIndex, float motorLevel, bool stopOtherMotors) => SetVibration(motorIndex, motorLevel, 0f, stopOtherMotors);
        public void SetVibration(int motorIndex, float motorLevel, float duration) => SetVibration(motorIndex, motorLevel, duration, false);

        /// <summary>Sets a motor's level; a duration above zero lets it stop by itself after that many seconds.</summary>
        public void SetVibration(int motorIndex, float motorLevel, float duration, bool stopOtherMotors)
        {
            if (!supportsVibration || motorIndex < 0 || motorIndex >= m_MotorLevel.Length) return;
            if (stopOtherMotors)
                for (int i = 0; i < m_MotorLevel.Length; i++) m_MotorLevel[i] = 0f;
            motorLevel = Mathf.Clamp01(motorLevel);
            m_MotorLevel[motorIndex] = motorLevel;
            m_MotorEnd[motorIndex] = duration > 0f ? Time.unscaledTime + duration : float.PositiveInfinity;
            m_VibrationCalls.Add(new VibrationCall { motorIndex = motorIndex, motorLevel = motorLevel, duration = duration, time = Time.unscaledTime });
        }

        public void SetVibration(float leftMotorLevel, float rightMotorLevel)
        {
            SetVibration(0, leftMotorLevel);
            SetVibration(1, rightMotorLevel);
        }

        public float GetVibration(int motorIndex)
        {
            if (motorIndex < 0 || motorIndex >= m_MotorLevel.Length) return 0f;
            return Time.unscaledTime < m_MotorEnd[motorIndex] ? m_MotorLevel[motorIndex] : 0f;
        }

        public void StopVibration()
        {
            for (int i = 0; i < m_MotorLevel.Length; i++) m_MotorLevel[i] = 0f;
            if (supportsVibration)
                m_VibrationCalls.Add(new VibrationCall { motorIndex = -1, motorLevel = 0f, duration = 0f, time = Time.unscaledTime });
        }

        /// <summary>Every vibration call made on this joystick, oldest first (for tests).</summary>
        public IReadOnlyList<VibrationCall> VibrationCalls => m_VibrationCalls;

        // ---------------------------------------------------------------- the host's side

        /// <summary>Holds a button action down or lets it go (host and tests).</summary>
        public void SetButton(string actionName, bool down)
        {
            m_Source.Set(ReInput.ActionIdForHost(actionName), down ? 1f : 0f);
            if (down) ReInput.NoteActive(this);
        }

        /// <summary>Moves an axis action, -1..1 (host and tests).</summary>
        public void SetAxis(string actionName, float value)
        {
            m_Source.Set(ReInput.ActionIdForHost(actionName), value);
            if (value != 0f) ReInput.NoteActive(this);
        }

        /// <summary>Holds a button action for the next `frames` frames, then lets it go.</summary>
        public void TapButton(string actionName, int frames = 1)
        {
            m_Source.Tap(ReInput.ActionIdForHost(actionName), frames);
            ReInput.NoteActive(this);
        }

        /// <summary>Lets every button and axis go.</summary>
        public void ReleaseAll() => m_Source.Clear();

        internal override void EndFrame() => m_Source.EndFrame();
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

        static bool IsButton(int actionId)
        {
            var a = ReInput.mapping.GetAction(actionId);
            return a != null && a.type == InputActionType.Button;
        }

        internal bool AnyButton()
        {
            foreach (var kv in m_Values)
                if (kv.Value > 0f && IsButton(kv.Key)) return true;
            return false;
        }

        internal bool AnyButtonDown()
        {
            foreach (var kv in m_Values)
                if (kv.Value > 0f && IsButton(kv.Key) && !(m_Prev.TryGetValue(kv.Key, out var p) && p > 0f)) return true;
            return false;
        }

        internal bool AnyButtonUp()
        {
            foreach (var kv in m_Prev)
                if (kv.Value > 0f && IsButton(kv.Key) && !(Get(kv.Key) > 0f)) return true;
            return false;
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

using System;
using System.Diagnostics;
using System.Threading;
using Rewired;
using Steamworks;
using UnityEngine;

namespace Start
{
    /// <summary>
    /// The host's part: builds the boot scene (which loads the rest as the game asks), then runs
    /// frames at real-time pace until the game quits or the process is stopped. Keys typed in the
    /// terminal reach the keyboard stand-in; Tab opens and closes the Steam overlay stand-in.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool stop = false;
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop = true; };

            GameHost.Boot();
            // "debug" ticks the boot scene's SettingsManager.debugMode, as the inspector would.
            if (Array.IndexOf(args, "debug") >= 0) UnityEngine.Object.FindObjectOfType<SettingsManager>().debugMode = true;

            var clock = Stopwatch.StartNew();
            double next = 0;
            while (!stop && !EngineHost.QuitRequested)
            {
                ReadTerminalKeys();
                EngineHost.Step();
                next += EngineHost.FrameStep;
                int wait = (int)((next - clock.Elapsed.TotalSeconds) * 1000);
                if (wait > 0) Thread.Sleep(wait);
            }
            return 0;
        }

        /// <summary>
        /// Each key typed is held for a few frames, long enough for the game to see it go down and up.
        /// </summary>
        static void ReadTerminalKeys()
        {
            if (Console.IsInputRedirected) return;
            while (Console.KeyAvailable)
            {
                var key = Console.ReadKey(true);
                if (key.Key == ConsoleKey.Tab)
                {
                    // The Steam client's overlay key: opens the overlay (no dialog), or closes it.
                    if (SteamFriends.IsOverlayOpen) SteamFriends.CloseGameOverlay();
                    else SteamFriends.ActivateGameOverlay("");
                    continue;
                }
                KeyboardKeyCode code = ToKeyCode(key.Key);
                if (code != KeyboardKeyCode.None)
                    ReInput.controllers.Keyboard.TapKey(code, 6);
            }
        }

        static KeyboardKeyCode ToKeyCode(ConsoleKey key)
        {
            switch (key)
            {
                case ConsoleKey.UpArrow: return KeyboardKeyCode.UpArrow;
                case ConsoleKey.DownArrow: return KeyboardKeyCode.DownArrow;
                case ConsoleKey.LeftArrow: return KeyboardKeyCode.LeftArrow;
                case ConsoleKey.RightArrow: return KeyboardKeyCode.RightArrow;
                case ConsoleKey.Spacebar: return KeyboardKeyCode.Space;
                case ConsoleKey.Enter: return KeyboardKeyCode.Return;
                case ConsoleKey.Escape: return KeyboardKeyCode.Escape;
                case ConsoleKey.Backspace: return KeyboardKeyCode.Backspace;
                case ConsoleKey.OemPeriod: return KeyboardKeyCode.Period;
                case ConsoleKey.OemComma: return KeyboardKeyCode.Comma;
            }
            if (key >= ConsoleKey.A && key <= ConsoleKey.Z)
                return (KeyboardKeyCode)Enum.Parse(typeof(KeyboardKeyCode), key.ToString());
            return KeyboardKeyCode.None;
        }
    }
}

/*
 * Serializable set of keyboard key codes for movement, combat actions and UI navigation, plus a
 * flag for whether these custom bindings are used.
 */
using UnityEngine;
using Rewired;

[System.Serializable]
public class KeyBindings
{
	public bool useCustomBindings;

	public KeyboardKeyCode MoveUp;
	public KeyboardKeyCode MoveRight;
	public KeyboardKeyCode MoveDown;
	public KeyboardKeyCode MoveLeft;

	public KeyboardKeyCode Dash;
	public KeyboardKeyCode Swipe;
	public KeyboardKeyCode Throw;
	public KeyboardKeyCode Back;

	public KeyboardKeyCode UISubmit;
	public KeyboardKeyCode UICancel;

	public KeyboardKeyCode UITabLeft;
	public KeyboardKeyCode UITabRight;

	public KeyboardKeyCode UIRestore;
}

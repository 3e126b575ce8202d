using Rewired;

/// <summary>
/// Names shown in button prompts: a keyboard key as it is printed on the key, and the gamepad
/// button each action sits on in the default controller layout.
/// </summary>
public static class ControllerGlyphs
{
    /// <summary>
    /// The label of a keyboard key: punctuation as its symbol, arrows as arrows, everything else
    /// by its name ("A", "Space", "Right Shift").
    /// </summary>
    public static string GetKeyboardKeyName(KeyboardKeyCode keyCode)
    {
        switch (keyCode)
        {
            case KeyboardKeyCode.Comma: return ",";
            case KeyboardKeyCode.Period: return ".";
            case KeyboardKeyCode.Slash: return "/";
            case KeyboardKeyCode.Backslash: return "\\";
            case KeyboardKeyCode.Semicolon: return ";";
            case KeyboardKeyCode.Quote: return "'";
            case KeyboardKeyCode.Minus: return "-";
            case KeyboardKeyCode.Equals: return "=";
            case KeyboardKeyCode.LeftBracket: return "[";
            case KeyboardKeyCode.RightBracket: return "]";
            case KeyboardKeyCode.BackQuote: return "`";
            case KeyboardKeyCode.UpArrow: return "\u2191";
            case KeyboardKeyCode.DownArrow: return "\u2193";
            case KeyboardKeyCode.LeftArrow: return "\u2190";
            case KeyboardKeyCode.RightArrow: return "\u2192";
            case KeyboardKeyCode.Return: return "Enter";
            case KeyboardKeyCode.Escape: return "Esc";
        }
        return Keyboard.GetKeyName(keyCode);
    }

    /// <summary>
    /// The gamepad button an action is on: face buttons for dash, swipe and wave, the right
    /// trigger for the hold-and-release throw, the bumpers for tabs.
    /// </summary>
    public static string GetJoystickButtonName(string actionName)
    {
        switch (actionName)
        {
            case "Dash": case "UISubmit": return "A";
            case "Back": case "UICancel": return "B";
            case "Swipe": return "X";
            case "Wave": case "UIRestore": return "Y";
            case "Throw": return "RT";
            case "UITabLeft": return "LB";
            case "UITabRight": return "RB";
            case "Pause": return "Start";
        }
        return actionName;
    }
}

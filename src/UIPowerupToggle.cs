using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A toggle for one powerup in the custom powerup row of the modifiers menu.
/// </summary>
public class UIPowerupToggle : Toggle
{
    public PowerupType powerupType;
}

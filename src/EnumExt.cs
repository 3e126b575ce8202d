/// <summary>
/// Flag helpers for PowerupType sets.
/// </summary>
public static class EnumExt
{
    /// <summary>
    /// True when the set holds any of the given powerups.
    /// </summary>
    public static bool HasPowerup(this PowerupType powerups, PowerupType powerup)
    {
        return (powerups & powerup) != PowerupType.None;
    }

    public static int CountSetFlags(ulong flags)
    {
        int count = 0;
        while (flags != 0)
        {
            flags &= flags - 1;
            count++;
        }
        return count;
    }
}

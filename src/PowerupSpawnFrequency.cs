/// <summary>
/// Three levels in order; Slow is 0, so an unset value means Slow.
/// </summary>
public enum PowerupSpawnFrequency
{
    Slow,
    Normal,
    Fast,
}

/// <summary>
/// How long the hiders get before the seeker is let go.
/// </summary>
public enum HideAndSeekHideTime
{
    Short,
    Medium,
    Long,
}

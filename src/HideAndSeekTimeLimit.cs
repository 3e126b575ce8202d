/// <summary>
/// How long the seeking phase lasts.
/// </summary>
public enum HideAndSeekTimeLimit
{
    Short,
    Medium,
    Long,
}

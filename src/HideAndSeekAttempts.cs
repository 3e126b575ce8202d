/// <summary>
/// How many seek attempts the seeker gets per hider.
/// </summary>
public enum HideAndSeekAttempts
{
    Few,
    Normal,
    Many,
}

/// <summary>
/// Hat 0 is no hat; the crown is the match winner's.
/// </summary>
public enum HatType
{
    None = 0,
    Cap,
    Beanie,
    TopHat,
    Bow,
    Crown,
}

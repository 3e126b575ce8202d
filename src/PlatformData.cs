/// <summary>
/// The platform DataManager saves on; each platform has its own subtype.
/// </summary>
public class PlatformData
{
}

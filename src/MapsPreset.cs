/// <summary>
/// The value is the preset's slot on the maps slider; slot 2 (all maps off) is no preset.
/// </summary>
public enum MapsPreset
{
    Custom = 0,
    AllMaps = 1,
    OriginalOnly = 3,
    DLCTwoOnly = 4,
    DLCThreeOnly = 5,
}

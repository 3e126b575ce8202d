public enum MapsPreset
{
    AllMaps,
    Custom,
    OriginalOnly,
    DLCTwoOnly,
    DLCThreeOnly,
}

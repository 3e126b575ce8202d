/// <summary>
/// The achievements; each match award names the one it unlocks.
/// </summary>
public enum AchievementType
{
    None,
    WinAMatch,
    MeleeMaster,
    Sharpshooter,
    Demolitionist,
    Firestarter,
    Untouchable,
    Deflector,
    Catcher,
    Collector,
    Survivor,
    GoldenHands,
    MasterOfDisguise,
}

/// <summary>
/// A set of powerups as flags: a player's active powerups and the match's available ones are
/// both held in one value.
/// </summary>
[System.Flags]
public enum PowerupType : ulong
{
    None = 0,
    ExplosiveDisc = 1 << 0,
    MultiDisc = 1 << 1,
    TeleportDisc = 1 << 2,
    FireDisc = 1 << 3,
    SlimeDisc = 1 << 4,
    MoveFaster = 1 << 5,
    DashThroughWalls = 1 << 6,
    Disguise = 1 << 7,
    ExtraDisc = 1 << 8,
    Shield = 1 << 9,
    ControlledDisc = 1 << 10,
    ShrinkingBounds = 1 << 11,
    Decoy = 1 << 12,
    DrillDisc = 1 << 13,
    ReverseInputs = 1 << 14,
    TimeImmune = 1 << 15,
}

/// <summary>
/// Kills is the deathmatch default and Survival the team and Golden Disc default; the lobby picks
/// between the two.
/// </summary>
public enum VictoryCondition
{
    Kills,
    Survival,
    KillCount,
    LastToKill,
}

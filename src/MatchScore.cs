/// <summary>
/// One player's or team's standing in a match. Points counts points earned; Suicides and
/// TeamKills each take one away, and Total is what is left. Rank is 1 for the leader.
/// </summary>
[System.Serializable]
public class MatchScore
{
    public int Points;
    public int Suicides;
    public int TeamKills;
    public int Total;
    public int Rank;
}

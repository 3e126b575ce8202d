/// <summary>
/// An award a player earns at the end of a match. Description is the localization term shown on
/// the award tile; achievementType is the achievement it unlocks for a human player.
/// </summary>
[System.Serializable]
public class MatchAward
{
    public string Description;
    public AchievementType achievementType;

    public MatchAward(string description, AchievementType achievementType)
    {
        Description = description;
        this.achievementType = achievementType;
    }
}

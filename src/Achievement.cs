/// <summary>
/// One achievement: its type, the name the store knows it by, and whether it has been earned.
/// </summary>
[System.Serializable]
public class Achievement
{
    public AchievementType achievementType;
    public string apiName;
    public bool achieved;

    public Achievement(AchievementType achievementType)
    {
        this.achievementType = achievementType;
        apiName = "ACH_" + achievementType.ToString().ToUpperInvariant();
    }
}

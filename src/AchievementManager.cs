using System;
using System.Collections.Generic;

/// <summary>
/// Keeps one Achievement per AchievementType and marks them earned. The platform subclass
/// (SteamAchievementManager) also reports each new unlock to the store.
/// </summary>
public class AchievementManager : Singleton<AchievementManager>
{
    public List<Achievement> achievements = CreateAchievements();

    static List<Achievement> CreateAchievements()
    {
        List<Achievement> list = new List<Achievement>();
        foreach (AchievementType type in Enum.GetValues(typeof(AchievementType)))
        {
            if (type != AchievementType.None)
            {
                list.Add(new Achievement(type));
            }
        }
        return list;
    }

    /// <summary>
    /// Marks the achievement earned and returns it; returns null when there is no such
    /// achievement or it was already earned, so nothing is reported twice.
    /// </summary>
    public virtual Achievement UnlockAchievement(AchievementType achievementType)
    {
        Achievement achievement = achievements.Find(a => a.achievementType == achievementType);
        if (achievement == null || achievement.achieved)
        {
            return null;
        }

        achievement.achieved = true;
        return achievement;
    }

    /// <summary>
    /// Unlocks the achievement an award names; awards that name none unlock nothing.
    /// </summary>
    public void UnlockAchievementFromMatchAward(MatchAward award)
    {
        if (award.achievementType != AchievementType.None)
        {
            UnlockAchievement(award.achievementType);
        }
    }
}

/*
 * Connects achievement tracking to Steam. LoadAchievements copies each achievement's unlocked
 * state from Steam. UnlockAchievement records the unlock through the base class, sets it on Steam
 * and asks the Steam updater to store stats on a later update.
 */
using UnityEngine;

using Steamworks;

public class SteamAchievementManager : AchievementManager
{
    //-------------------------------------------------------------------------
    public void LoadAchievements()
    {
        foreach (Achievement achievement in achievements)
        {
            // GetAchievement writes Steam's state directly into achievement.achieved; a false
            // return only logs a warning and the loop continues.
            if (!SteamUserStats.GetAchievement(achievement.apiName, out achievement.achieved))
            {
                Debug.LogWarning("SteamUserStats.GetAchievement failed " +
                    "for Achievement " + achievement.apiName +
                    "\nIs it registered in the Steam Partner site?");
            }
        }
    }


    //-------------------------------------------------------------------------
    public override Achievement UnlockAchievement(AchievementType achievementType)
    {
        // If any of these three checks fails, nothing is unlocked, not even locally, because the
        // base call comes after them.
        if (!SteamManager.Initialized)
        {
            return null;
        }

        if (!Singleton<SteamUpdater>.Instance.areLocalStatsValid)
        {
            return null;
        }

        if (Singleton<SettingsManager>.Instance.demoMode)
        {
            return null;
        }


        Achievement achievement = base.UnlockAchievement(achievementType);
        // A null from the base class is passed on, and Steam is not touched.
        if (achievement == null)
        {
            return null;
        }

        Debug.Log("Achievement unlocked! " + achievementType.ToString());


        SteamUserStats.SetAchievement(achievement.apiName);
        Singleton<SteamUpdater>.Instance.StoreStatsNextFrame();

        return achievement;
    }

}

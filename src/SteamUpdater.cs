using UnityEngine;

using Steamworks;

/// <summary>
/// Requests stats once, records when they arrive, and sends pending stores from Update.
/// </summary>
public class SteamUpdater : Singleton<SteamUpdater>
{
    CGameID gameID;

    bool hasRequestedStats = false;
    public bool areLocalStatsValid = false;

    bool storeStatsNextFrame = false;


    protected Callback<GameOverlayActivated_t> gameOverlayActivatedCallback;
    protected Callback<UserStatsReceived_t> userStatsReceivedCallback;
    protected Callback<UserStatsStored_t> userStatsStoredCallback;
    protected Callback<UserAchievementStored_t> userAchievementStoredCallback;

    //-------------------------------------------------------------------------
    void OnEnable()
    {
        if (!SteamManager.Initialized)
        {
            return;
        }

        // The app id is kept so that callbacks for other games can be filtered out.
        gameID = new CGameID(SteamUtils.GetAppID());

        // The callbacks are held in fields so they stay referenced and keep firing.
        userStatsReceivedCallback = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
        userStatsStoredCallback = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
        userAchievementStoredCallback = Callback<UserAchievementStored_t>.Create(OnAchievementStored);

        // These need to be reset to get the stats upon an Assembly reload in the Editor.
        hasRequestedStats = false;
        areLocalStatsValid = false;

        gameOverlayActivatedCallback = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
    }

    //-------------------------------------------------------------------------
    void Update()
    {
        if (!SteamManager.Initialized)
        {
            return;
        }

        // Retried every frame until RequestCurrentStats returns true.
        if (!hasRequestedStats)
        {
            // Get info from Steam
            if (!SteamManager.Initialized)
            {
                hasRequestedStats = true;
                return;
            }

            bool bSuccess = SteamUserStats.RequestCurrentStats();

            // This function should only return false if we weren't logged in, and we already checked that.
            // But handle it being false again anyway, just to be safe.
            hasRequestedStats = bSuccess;
        }

        // Stores wait until stats have been received, so unloaded local values are never sent.
        if (!areLocalStatsValid)
        {
            return;
        }

        // A failed StoreStats keeps the flag set so it is retried on the next frame. Several
        // requests made within one frame collapse into a single call.
        if (storeStatsNextFrame)
        {
            bool bSuccess = SteamUserStats.StoreStats();
            // If this failed, we never sent anything to the server, try
            // again later.
            storeStatsNextFrame = !bSuccess;
        }
    }

    //-------------------------------------------------------------------------
    public void StoreStatsNextFrame()
    {
        // Only sets the flag. The store happens in Update once stats are valid.
        storeStatsNextFrame = true;
    }

    //-------------------------------------------------------------------------
    void OnGameOverlayActivated(GameOverlayActivated_t pCallback)
    {
        Debug.Log("Game overlay triggered");

        // m_bActive is a byte, and any nonzero value means the overlay opened.
        if (pCallback.m_bActive != 0)
        {
            Singleton<GameManager>.Instance.OnGameOverlayActivated();
            Debug.Log("Steam Overlay has been activated");
        }
        else
        {
            Singleton<GameManager>.Instance.OnGameOverlayClosed();
            Debug.Log("Steam Overlay has been closed");
        }
    }

    //-----------------------------------------------------------------------------
    // Purpose: We have stats data from Steam. It is authoritative, so update
    //			our data with those results now.
    //-----------------------------------------------------------------------------
    void OnUserStatsReceived(UserStatsReceived_t pCallback)
    {
        if (!SteamManager.Initialized)
            return;

        // we may get callbacks for other games' stats arriving, ignore them
        if ((ulong)gameID == pCallback.m_nGameID)
        {
            if (EResult.k_EResultOK == pCallback.m_eResult)
            {
                Debug.Log("Received stats and achievements from Steam\n");

                // Set before achievements are loaded, so that UnlockAchievement is accepted from
                // this point on.
                areLocalStatsValid = true;

                //Achievements
                if ((Singleton<AchievementManager>.Instance != null) &&
					(Singleton<AchievementManager>.Instance is SteamAchievementManager))
                {
                    (Singleton<AchievementManager>.Instance as SteamAchievementManager).LoadAchievements();
                }
                else
                {
                    Debug.Log("SteamAchievementManager is missing from the scene!");
                }
            }
            else
            {
                Debug.Log("RequestStats - failed, " + pCallback.m_eResult.ToString());
            }
        }
    }

    //-----------------------------------------------------------------------------
    // Purpose: Our stats data was stored!
    //----------------------------------------------------------------------------- 
    void OnUserStatsStored(UserStatsStored_t pCallback)
    {
        // we may get callbacks for other games' stats arriving, ignore them
        if ((ulong)gameID == pCallback.m_nGameID)
        {
            if (EResult.k_EResultOK == pCallback.m_eResult)
            {
                Debug.Log("StoreStats - success");
            }
            else if (EResult.k_EResultInvalidParam == pCallback.m_eResult)
            {
                Debug.Log("StoreStats - some failed to validate");

                // One or more stats we set broke a constraint. They've been reverted,
                // and we should re-iterate the values now to keep in sync.
                UserStatsReceived_t callback = new UserStatsReceived_t();
                callback.m_eResult = EResult.k_EResultOK;
                callback.m_nGameID = (ulong)gameID;

                // Reuses the received handler with a made-up OK result, so achievements are
                // reloaded from the reverted values.
                OnUserStatsReceived(callback);
            }
            else
            {
                Debug.Log("StoreStats - failed, " + pCallback.m_eResult.ToString());
            }
        }
    }

    //-------------------------------------------------------------------------
    private void OnAchievementStored(UserAchievementStored_t pCallback)
    {
        // we may get callbacks for other games' stats arriving, ignore them
        if ((ulong)gameID == pCallback.m_nGameID)
        {
            // A max progress of zero means a full unlock rather than a progress update.
            if (0 == pCallback.m_nMaxProgress)
            {
                Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
            }
            else
            {
                Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
            }
        }
    }

    //-------------------------------------------------------------------------
    public void UIResponse_OpenFriends()
    {
        Debug.Log("Open Steam friends list");
        // "Friends" is a dialog name that the overlay recognizes.
        SteamFriends.ActivateGameOverlay("Friends");
    }

}

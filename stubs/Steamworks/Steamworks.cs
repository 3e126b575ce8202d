// Stands in for Steamworks.NET (namespace Steamworks), the Steam client API: achievements are kept
// in memory, and the stats and achievement callbacks are raised on the next frame; DLC answers
// "not owned" unless a test calls SteamApps.SetDlcOwnedForTest; ActivateGameOverlay opens the
// overlay and raises GameOverlayActivated_t (SteamFriends.CloseGameOverlay closes it again).
// EngineHost.Reset clears it all. Written for this project.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    public enum EResult
    {
        k_EResultNone = 0,
        k_EResultOK = 1,
        k_EResultFail = 2,
        k_EResultNoConnection = 3,
        k_EResultInvalidParam = 8,
    }

    public struct AppId_t : IEquatable<AppId_t>
    {
        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }

        public bool Equals(AppId_t other) => m_AppId == other.m_AppId;

        public override bool Equals(object other) => other is AppId_t a && a.m_AppId == m_AppId;

        public override int GetHashCode() => m_AppId.GetHashCode();

        public override string ToString() => m_AppId.ToString();
    }

    /// <summary>A game id; for a plain Steam app it is the app id.</summary>
    public struct CGameID : IEquatable<CGameID>
    {
        public ulong m_GameID;

        public CGameID(AppId_t nAppID)
        {
            m_GameID = nAppID.m_AppId;
        }

        public static explicit operator ulong(CGameID that) => that.m_GameID;

        public bool Equals(CGameID other) => m_GameID == other.m_GameID;

        public override bool Equals(object other) => other is CGameID g && g.m_GameID == m_GameID;

        public override int GetHashCode() => m_GameID.GetHashCode();

        public override string ToString() => m_GameID.ToString();
    }

    // ---------------------------------------------------------------- callback payloads

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserStatsStored_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
        public uint m_nCurProgress;
        public uint m_nMaxProgress;
    }

    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }

    public struct DlcInstalled_t
    {
        public AppId_t m_nAppID;
    }

    /// <summary>
    /// A registered callback for one payload type. It stays registered until Dispose or Unregister
    /// (or EngineHost.Reset); there is no garbage-collection unregistering here.
    /// </summary>
    public sealed class Callback<T> : IDisposable where T : struct
    {
        public delegate void DispatchDelegate(T param);

        readonly DispatchDelegate m_Func;

        Callback(DispatchDelegate func)
        {
            m_Func = func;
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            var callback = new Callback<T>(func);
            callback.Register();
            return callback;
        }

        public void Register()
        {
            if (!SteamState.s_Callbacks.Contains(this)) SteamState.s_Callbacks.Add(this);
        }

        public void Unregister() => SteamState.s_Callbacks.Remove(this);

        public void Dispose() => Unregister();

        /// <summary>A callback whose owner (a script) has been destroyed is dropped instead.</summary>
        internal void Invoke(T param)
        {
            if (m_Func == null) return;
            if (m_Func.Target is UnityEngine.Object owner && owner == null)
            {
                Unregister();
                return;
            }
            m_Func(param);
        }
    }

    // ---------------------------------------------------------------- the API

    public static class SteamUtils
    {
        /// <summary>The app id the stand-in answers with (Steam's public test app).</summary>
        public static AppId_t GetAppID() => new AppId_t(SteamState.AppId);
    }

    public static class SteamUserStats
    {
        /// <summary>Always succeeds; UserStatsReceived_t (OK, this app) follows on the next frame.</summary>
        public static bool RequestCurrentStats()
        {
            SteamState.Queue(() =>
            {
                SteamState.s_StatsReceived = true;
                SteamState.Dispatch(new UserStatsReceived_t { m_nGameID = SteamState.AppId, m_eResult = EResult.k_EResultOK });
            });
            return true;
        }

        /// <summary>False until the stats have been received, as in Steam.</summary>
        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            if (!SteamState.s_StatsReceived || string.IsNullOrEmpty(pchName)) return false;
            pbAchieved = SteamState.s_Achieved.Contains(pchName);
            return true;
        }

        public static bool SetAchievement(string pchName)
        {
            if (!SteamState.s_StatsReceived || string.IsNullOrEmpty(pchName)) return false;
            SteamState.s_Achieved.Add(pchName);
            return true;
        }

        /// <summary>
        /// Sends the stats and achievements: false until the stats have been received. On the next
        /// frame it raises UserAchievementStored_t for each achievement newly stored, then
        /// UserStatsStored_t (OK).
        /// </summary>
        public static bool StoreStats()
        {
            if (!SteamState.s_StatsReceived) return false;
            var newly = new List<string>();
            foreach (string name in SteamState.s_Achieved)
                if (SteamState.s_Stored.Add(name)) newly.Add(name);
            SteamState.s_Stored.IntersectWith(SteamState.s_Achieved);
            SteamState.Queue(() =>
            {
                foreach (string name in newly)
                    SteamState.Dispatch(new UserAchievementStored_t { m_nGameID = SteamState.AppId, m_rgchAchievementName = name });
                SteamState.Dispatch(new UserStatsStored_t { m_nGameID = SteamState.AppId, m_eResult = EResult.k_EResultOK });
            });
            return true;
        }

        // ---- the record (not Steam API)

        /// <summary>The achievements as the server has them (set, then sent by StoreStats).</summary>
        public static IReadOnlyCollection<string> StoredAchievements => SteamState.s_Stored;
    }

    public static class SteamFriends
    {
        /// <summary>Opens the overlay (any dialog): GameOverlayActivated_t(1) on the next frame.</summary>
        public static void ActivateGameOverlay(string pchDialog) => SteamState.SetOverlay(true);

        // ---- the host's side (not Steam API)

        public static bool IsOverlayOpen => SteamState.s_OverlayOpen;

        /// <summary>The user closes the overlay: GameOverlayActivated_t(0) on the next frame.</summary>
        public static void CloseGameOverlay() => SteamState.SetOverlay(false);
    }

    public static class SteamApps
    {
        public static bool BIsDlcInstalled(AppId_t appID) => SteamState.s_OwnedDlc.Contains(appID.m_AppId);

        /// <summary>
        /// Not Steam API: only a test changes DLC ownership (nothing is owned otherwise). Gaining a
        /// DLC raises DlcInstalled_t on the next frame.
        /// </summary>
        public static void SetDlcOwnedForTest(AppId_t appID, bool owned)
        {
            if (owned)
            {
                if (SteamState.s_OwnedDlc.Add(appID.m_AppId))
                    SteamState.Queue(() => SteamState.Dispatch(new DlcInstalled_t { m_nAppID = appID }));
            }
            else
            {
                SteamState.s_OwnedDlc.Remove(appID.m_AppId);
            }
        }
    }

    /// <summary>The Steam stand-in's state (not Steam API). EngineHost.Reset clears it.</summary>
    internal static class SteamState
    {
        internal const uint AppId = 480;

        internal static readonly List<object> s_Callbacks = new List<object>();
        internal static readonly HashSet<string> s_Achieved = new HashSet<string>();
        internal static readonly HashSet<string> s_Stored = new HashSet<string>();
        internal static readonly HashSet<uint> s_OwnedDlc = new HashSet<uint>();
        internal static bool s_StatsReceived;
        internal static bool s_OverlayOpen;
        static readonly List<KeyValuePair<int, Action>> s_Pending = new List<KeyValuePair<int, Action>>();

        static SteamState()
        {
            EngineHost.s_UpdateHooks.Add(RunPending);
            EngineHost.s_ResetHooks.Add(Clear);
        }

        static void Clear()
        {
            s_Callbacks.Clear();
            s_Achieved.Clear();
            s_Stored.Clear();
            s_OwnedDlc.Clear();
            s_StatsReceived = false;
            s_OverlayOpen = false;
            s_Pending.Clear();
        }

        /// <summary>Runs the action in the update hooks of a later frame than this one.</summary>
        internal static void Queue(Action action) => s_Pending.Add(new KeyValuePair<int, Action>(Time.frameCount, action));

        static void RunPending()
        {
            var due = new List<Action>();
            for (int i = 0; i < s_Pending.Count; i++)
            {
                if (s_Pending[i].Key >= Time.frameCount) continue;
                due.Add(s_Pending[i].Value);
                s_Pending.RemoveAt(i--);
            }
            foreach (var action in due) action();
        }

        internal static void Dispatch<T>(T param) where T : struct
        {
            foreach (var c in s_Callbacks.ToArray())
                if (c is Callback<T> callback) callback.Invoke(param);
        }

        internal static void SetOverlay(bool open)
        {
            if (s_OverlayOpen == open) return;
            s_OverlayOpen = open;
            Queue(() => Dispatch(new GameOverlayActivated_t { m_bActive = open ? (byte)1 : (byte)0 }));
        }
    }
}

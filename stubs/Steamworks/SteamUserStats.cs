// Stand-in for the platform SDK: the player's stats and achievements as the platform holds them.
using System.Collections.Generic;

namespace Steamworks
{
    /// <summary>
    /// With no platform client every call fails (returns false) and nothing is kept. When a test
    /// has made SteamManager answer as signed in, what is set is what is read, and nothing else.
    /// </summary>
    public static class SteamUserStats
    {
        private static readonly Dictionary<string, int> Stats = new Dictionary<string, int>();
        private static readonly Dictionary<string, bool> Achievements = new Dictionary<string, bool>();

        /// <summary>
        /// Dispatches the registered UserStatsReceived_t callbacks at once, with k_EResultOK and
        /// the app id.
        /// </summary>
        public static bool RequestCurrentStats()
        {
            if (!SteamManager.Initialized)
            {
                return false;
            }
            UserStatsReceived_t received = new UserStatsReceived_t();
            received.m_nGameID = SteamUtils.GetAppID().m_AppId;
            received.m_eResult = EResult.k_EResultOK;
            Callback<UserStatsReceived_t>.Dispatch(received);
            return true;
        }

        public static bool StoreStats()
        {
            return SteamManager.Initialized;
        }

        public static bool GetStat(string name, out int data)
        {
            data = 0;
            return SteamManager.Initialized && Stats.TryGetValue(name, out data);
        }

        public static bool SetStat(string name, int data)
        {
            if (!SteamManager.Initialized)
            {
                return false;
            }
            Stats[name] = data;
            return true;
        }

        public static bool GetAchievement(string name, out bool achieved)
        {
            achieved = false;
            return SteamManager.Initialized && Achievements.TryGetValue(name, out achieved);
        }

        public static bool SetAchievement(string name)
        {
            if (!SteamManager.Initialized)
            {
                return false;
            }
            Achievements[name] = true;
            return true;
        }

        internal static void Clear()
        {
            Stats.Clear();
            Achievements.Clear();
        }
    }
}

// Stand-in for the platform SDK: the player's stats and achievements as the platform holds them.
namespace Steamworks
{
    /// <summary>
    /// With no platform client every call fails (returns false) and nothing is kept.
    /// </summary>
    public static class SteamUserStats
    {
        /// <summary>
        /// No request is sent, so no UserStatsReceived_t callback ever comes.
        /// </summary>
        public static bool RequestCurrentStats()
        {
            return false;
        }

        public static bool StoreStats()
        {
            return false;
        }

        public static bool GetStat(string name, out int data)
        {
            data = 0;
            return false;
        }

        public static bool SetStat(string name, int data)
        {
            return false;
        }

        public static bool GetAchievement(string name, out bool achieved)
        {
            achieved = false;
            return false;
        }

        public static bool SetAchievement(string name)
        {
            return false;
        }
    }
}

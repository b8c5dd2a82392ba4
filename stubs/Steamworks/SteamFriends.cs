// Stand-in for the platform SDK: the signed-in player's name (none, with no client).
namespace Steamworks
{
    public static class SteamFriends
    {
        /// <summary>
        /// No platform client runs, so there is no signed-in player: an empty name.
        /// </summary>
        public static string GetPersonaName()
        {
            return "";
        }
    }
}

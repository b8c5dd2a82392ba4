// Stand-in for the platform SDK: the signed-in player's name.
namespace Steamworks
{
    public static class SteamFriends
    {
        /// <summary>
        /// A fixed name; the game asks only when SteamManager.Initialized.
        /// </summary>
        public static string GetPersonaName()
        {
            return "Player";
        }
    }
}

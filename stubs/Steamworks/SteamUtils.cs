// Stand-in for the platform SDK: the running app's id.
namespace Steamworks
{
    public static class SteamUtils
    {
        /// <summary>
        /// Always app id 0.
        /// </summary>
        public static AppId_t GetAppID()
        {
            return new AppId_t();
        }
    }
}

// Stand-in for the platform SDK: the reply to a stats request, with the app id and result types it uses.
namespace Steamworks
{
    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct AppId_t
    {
        public uint m_AppId;
    }

    public enum EResult
    {
        k_EResultOK = 1
    }
}

// Stand-in for Steamworks.NET (SteamAPI, SteamApps, AppId_t). Steam is a store and sign-in
// service that is not on this machine: no Steam client runs, so SteamAPI.Init answers false and
// no app is ever subscribed.
namespace Steamworks
{
    public struct AppId_t
    {
        public uint m_AppId;
        public AppId_t(uint value) { m_AppId = value; }
    }

    public static class SteamAPI
    {
        public static bool Init() => false;
    }

    public static class SteamApps
    {
        public static bool BIsSubscribedApp(AppId_t appID) => false;
    }
}

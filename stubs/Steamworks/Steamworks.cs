// Stand-in for Steamworks.NET: no Steam client here, so nothing signs in and every call answers "no".
using UnityEngine;

namespace Steamworks
{
    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value) { m_AppId = value; }
    }

    public enum EActivateGameOverlayToWebPageMode
    {
        k_EActivateGameOverlayToWebPageMode_Default,
        k_EActivateGameOverlayToWebPageMode_Modal,
    }

    public static class SteamAPI
    {
        public static bool RestartAppIfNecessary(AppId_t appId) => false;
        public static bool Init() => false;
        public static void RunCallbacks() { }
        public static void Shutdown() { }
    }

    public static class Packsize
    {
        public static bool Test() => true;
    }

    public static class DllCheck
    {
        public static bool Test() => true;
    }

    public static class SteamUserStats
    {
        public static bool SetAchievement(string name) => false;
        public static bool StoreStats() => false;
    }

    public static class SteamFriends
    {
        public static void ActivateGameOverlayToWebPage(string url,
            EActivateGameOverlayToWebPageMode mode = EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default) { }
    }
}

// The component that would hold the Steam session; without Steam it never starts one.
public class SteamManager : MonoBehaviour
{
    public static bool Initialized => false;
}

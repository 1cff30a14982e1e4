// Stand-in for Unity's Social API (the platform's sign-in and achievements service) and for the
// empty UnityEngine.Analytics namespace the game imports. A service: it logs each request and
// answers it at once, the sign-in with success.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ShowAchievementsUI();
    }

    public class Local : ISocialPlatform
    {
        class User : ILocalUser
        {
            public bool authenticated { get; set; }
            public void Authenticate(Action<bool> callback)
            {
                Debug.Log("[social] authenticate");
                authenticated = true;
                if (callback != null) callback(true);
            }
        }

        readonly User user = new User();

        public ILocalUser localUser { get { return user; } }
        public void ReportProgress(string id, double progress, Action<bool> callback)
        {
            Debug.Log("[social] progress " + id + " " + progress);
            if (callback != null) callback(true);
        }
        public void ShowAchievementsUI() { Debug.Log("[social] show achievements"); }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        public static ISocialPlatform Active = new Local();
        public static ILocalUser localUser { get { return Active.localUser; } }
        public static void ReportProgress(string id, double progress, Action<bool> callback) { Active.ReportProgress(id, progress, callback); }
        public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
    }
}

namespace UnityEngine.Analytics
{
    /// <summary>Unity Analytics: imported by the game, nothing of it is called.</summary>
    public static class Analytics { }
}

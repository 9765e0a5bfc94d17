// Stand-in for the Unity engine's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms and its Game Center
// platform). There is no game service here: the user is never signed in (Authenticate calls back false),
// no achievement is loaded and no progress is reported.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        static ISocialPlatform s_Active;
        public static ISocialPlatform Active { get => s_Active ??= new SocialPlatforms.Local(); set => s_Active = value; }
        public static ILocalUser localUser => Active.localUser;
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
        DateTime lastReportedDate { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void LoadAchievements(Action<IAchievement[]> callback);
    }

    // A platform nobody signs in to: the base of the stand-in platforms (Game Center, Google Play, GameCircle).
    public class Local : ISocialPlatform
    {
        sealed class NoUser : ILocalUser
        {
            public void Authenticate(Action<bool> callback) { callback?.Invoke(false); }
        }
        readonly ILocalUser m_User = new NoUser();
        public ILocalUser localUser => m_User;
        public void ReportProgress(string achievementID, double progress, Action<bool> callback) { callback?.Invoke(false); }
        public void LoadAchievements(Action<IAchievement[]> callback) { callback?.Invoke(new IAchievement[0]); }
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    public class GameCenterPlatform : Local
    {
        public static void ShowDefaultAchievementCompletionBanner(bool value) { }
    }
}

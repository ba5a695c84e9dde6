// Stand-in for the Unity engine's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms): calls go
// to the active platform, which the Play Games stand-in sets.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
    }
    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
    }
    public interface ILeaderboard
    {
        string id { get; set; }
    }
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void Authenticate(ILocalUser user, Action<bool> callback);
        IAchievement CreateAchievement();
        ILeaderboard CreateLeaderboard();
        void LoadAchievements(Action<IAchievement[]> callback);
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        /// <summary>
        /// Starts null in this stub, so every Social call throws until a platform is assigned;
        /// Unity's Social.Active falls back to a default platform instead.
        /// </summary>
        public static ISocialPlatform Active { get; set; }
        public static ILocalUser localUser => Active.localUser;
        public static IAchievement CreateAchievement() => Active.CreateAchievement();
        public static ILeaderboard CreateLeaderboard() => Active.CreateLeaderboard();
        public static void LoadAchievements(Action<IAchievement[]> callback) => Active.LoadAchievements(callback);
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => Active.ReportProgress(achievementID, progress, callback);
        public static void ReportScore(long score, string board, Action<bool> callback) => Active.ReportScore(score, board, callback);
        public static void ShowAchievementsUI() => Active.ShowAchievementsUI();
        public static void ShowLeaderboardUI() => Active.ShowLeaderboardUI();
    }
}

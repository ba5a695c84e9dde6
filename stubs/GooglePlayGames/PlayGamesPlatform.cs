// Stand-in for Google Play Games (GooglePlayGames, sign-in and achievements service, not rebuilt):
// sign-in answers at once; reported achievements and scores are kept and answered true; the show
// calls print what is kept.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder EnableSavedGames() => this;
            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public interface ISavedGameClient { }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();
        public readonly Dictionary<string, double> Achievements = new Dictionary<string, double>();
        public readonly Dictionary<string, long> Scores = new Dictionary<string, long>();
        readonly LocalUser user = new LocalUser();

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }
        /// <summary>
        /// Ignores the configuration, which the real plugin keeps for its client.
        /// </summary>
        public static void InitializeInstance(BasicApi.PlayGamesClientConfiguration configuration) { }

        public ILocalUser localUser => user;
        /// <summary>
        /// Signs in at once and always succeeds, with no sign-in screen and no failure, unlike the
        /// real service.
        /// </summary>
        public void Authenticate(ILocalUser u, Action<bool> callback)
        {
            user.authenticated = true;
            callback?.Invoke(true);
        }
        public IAchievement CreateAchievement() => new Achievement();
        public ILeaderboard CreateLeaderboard() => new Leaderboard();
        public void LoadAchievements(Action<IAchievement[]> callback)
            => callback?.Invoke(Achievements.Select(a => (IAchievement)new Achievement { id = a.Key, percentCompleted = a.Value }).ToArray());
        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Achievements[achievementID] = progress;
            callback?.Invoke(true);
        }
        public void ReportScore(long score, string board, Action<bool> callback)
        {
            Scores[board] = score;
            callback?.Invoke(true);
        }
        /// <summary>
        /// Only logs what is stored, where the real plugin opens the Play Games achievements
        /// screen.
        /// </summary>
        public void ShowAchievementsUI()
        {
            Debug.Log("Achievements: " + (Achievements.Count == 0 ? "none" : string.Join(", ", Achievements.Select(a => a.Key + " " + a.Value + "%"))));
        }
        public void ShowLeaderboardUI()
        {
            Debug.Log("Leaderboards: " + (Scores.Count == 0 ? "none" : string.Join(", ", Scores.Select(s => s.Key + " " + s.Value))));
        }

        class LocalUser : ILocalUser
        {
            public bool authenticated { get; set; }
        }
        class Achievement : IAchievement
        {
            public string id { get; set; }
            public double percentCompleted { get; set; }
        }
        class Leaderboard : ILeaderboard
        {
            public string id { get; set; }
        }
    }
}

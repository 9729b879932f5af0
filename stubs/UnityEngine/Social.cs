// Stands in for Unity's Social API (UnityEngine.SocialPlatforms): it delegates to the active platform (Play Games sets itself active).
using System;

namespace UnityEngine.SocialPlatforms {
    public interface ILocalUser {
        string id { get; }
        string userName { get; }
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform {
        ILocalUser localUser { get; }
        void ReportScore(long score, string board, Action<bool> callback);
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter {
    public class GameCenterPlatform { }
}

namespace UnityEngine {
    using UnityEngine.SocialPlatforms;

    public static class Social {
        /// <summary>
        /// Null until a platform sets it in this stub, so every Social call throws before then;
        /// Unity supplies a default platform.
        /// </summary>
        public static ISocialPlatform Active { get; set; }

        public static ILocalUser localUser { get { return Active.localUser; } }

        public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
        public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
        public static void ShowLeaderboardUI() { Active.ShowLeaderboardUI(); }
    }
}

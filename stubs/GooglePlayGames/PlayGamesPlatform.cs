// Stands in for Google Play Games plugin for Unity: sign-in with one local player (PlayGamesAccount.Current), scores and achievements kept.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi {
    public class PlayGamesClientConfiguration {
        public bool EmailRequested { get; private set; }

        public class Builder {
            private bool email;

            public Builder RequestEmail() {
                email = true;
                return this;
            }

            public PlayGamesClientConfiguration Build() {
                return new PlayGamesClientConfiguration { EmailRequested = email };
            }
        }
    }
}

namespace GooglePlayGames {
    // Stand-in setting: the device's Play Games player.
    public class PlayGamesAccount {
        public static PlayGamesAccount Current = new PlayGamesAccount { Id = "g01234567890123456789", Name = "Local Player", Email = "local.player@example.com" };

        public string Id;
        public string Name;
        public string Email;
        public bool AcceptsSignIn = true;
    }

    public class PlayGamesLocalUser : ILocalUser {
        internal PlayGamesAccount account; // set while signed in
        internal string idToken;

        public string id { get { return account != null ? account.Id : "0"; } }
        public string userName { get { return account != null ? account.Name : ""; } }
        public bool authenticated { get { return account != null; } }

        public string Email {
            get { return account != null && PlayGamesPlatform.Instance.config.EmailRequested ? account.Email : null; }
        }

        public string GetIdToken() {
            return idToken;
        }

        // Answers at the next frame, as the sign-in flow does.
        public void Authenticate(Action<bool> callback) {
            PlayGamesAccount asked = PlayGamesAccount.Current;
            EngineHost.Post(() => {
                if (account == null && asked != null && asked.AcceptsSignIn) {
                    account = asked;
                    // A token is made at every sign-in here, while the plugin gives one only when
                    // the configuration requested an ID token.
                    idToken = Guid.NewGuid().ToString("N");
                }
                if (callback != null) callback(account != null);
            });
        }
    }

    public class PlayGamesPlatform : ISocialPlatform {
        public static bool DebugLogEnabled;
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        // Stand-in records.
        public readonly List<KeyValuePair<string, long>> ReportedScores = new List<KeyValuePair<string, long>>();
        public readonly Dictionary<string, double> AchievementProgress = new Dictionary<string, double>();
        public readonly Dictionary<string, int> AchievementSteps = new Dictionary<string, int>();
        public int LeaderboardUIShown;
        public int AchievementsUIShown;

        internal PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();
        private readonly PlayGamesLocalUser user = new PlayGamesLocalUser();

        public static void InitializeInstance(PlayGamesClientConfiguration configuration) {
            Instance.config = configuration;
        }

        public static PlayGamesPlatform Activate() {
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser { get { return user; } }

        public string GetServerAuthCode() {
            // A code is given to any signed-in user here, while the plugin gives one only when the
            // configuration requested a server auth code.
            return user.authenticated ? "4/" + Guid.NewGuid().ToString("N") : null;
        }

        public void SignOut() {
            user.account = null;
            user.idToken = null;
        }

        // Signed out, reports fail (callback false) and nothing is kept.
        private void Report(Action<bool> callback, Action keep) {
            bool ok = user.authenticated;
            if (ok) keep();
            if (callback != null) EngineHost.Post(() => callback(ok));
        }

        public void ReportScore(long score, string board, Action<bool> callback) {
            Report(callback, () => ReportedScores.Add(new KeyValuePair<string, long>(board, score)));
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback) {
            Report(callback, () => {
                double old;
                AchievementProgress[achievementID] = AchievementProgress.TryGetValue(achievementID, out old) ? Math.Max(old, progress) : progress;
            });
        }

        public void IncrementAchievement(string achievementID, int steps, Action<bool> callback) {
            Report(callback, () => {
                int old;
                AchievementSteps[achievementID] = (AchievementSteps.TryGetValue(achievementID, out old) ? old : 0) + steps;
            });
        }

        public void ShowLeaderboardUI() {
            // Only counts calls; unlike the plugin, no leaderboard or achievements screen opens.
            LeaderboardUIShown++;
        }

        public void ShowAchievementsUI() {
            AchievementsUIShown++;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Backend;
using Facebook.Unity;
using Firebase.Database;
using Firebase.DynamicLinks;
using Firebase.Messaging;
using Firebase.Storage;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 18-23: cloud save and load, Play Games, Facebook, share and invite, referral rewards
/// and push notifications, driven from the Menu's settings, profile and share panels, popups, the map.</summary>
public class ServicesTests : IDisposable {
    static readonly PlayGamesAccount playGames0 = PlayGamesAccount.Current;
    static readonly FacebookAccount facebook0 = FacebookAccount.Current;
    int errors0;

    // No game code threw while the test ran. Both services sign out again.
    public void Dispose() {
        SignOutBoth();
        PlayGamesAccount.Current = playGames0;
        FacebookAccount.Current = facebook0;
        Assert.Empty(EngineHost.Exceptions.Skip(errors0));
    }

    /// <summary>Loads the Menu signed out of both services, with a new Play Games player.</summary>
    MenuViewController Menu() {
        App.Load("Menu");
        SignOutBoth();
        PlayGamesAccount.Current = new PlayGamesAccount { Id = Unique("g"), Name = "Pat Player" };
        errors0 = EngineHost.Exceptions.Count;
        return UnityEngine.Object.FindObjectOfType<MenuViewController>();
    }

    static void SignOutBoth() => EngineHost.Run(() => {
        FBHelper.DoFBLogout();
        PlayGamesPlatform.Instance.SignOut();
    });

    static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 10);
    static int Money => ProfileManager.Instance.Money;
    static bool LoaderShown => GameObject.Find("SimpleLoader(Clone)") != null;

    /// <summary>Opens the settings panel unless it is open, and clicks its buttons in turn.</summary>
    static void Settings(params string[] buttons) {
        if (GameObject.Find("SettingsPanel") == null) {
            App.Click("Settings");
        }
        foreach (string button in buttons) {
            App.Click("SettingsPanel/" + button);
        }
    }

    static string LocalSave => Application.persistentDataPath + "/savedGames.gd";
    static string CloudSave => Path.Combine(FirebaseStorage.LocalFolder, Constants.firebaseStorageUrl.Substring(5).TrimEnd('/'),
        "SaveFile", PlayGamesAccount.Current.Id, "savedGames.gd");
    static readonly string[] Level2Keys = { "maxPlayedLevel_1", "score_1_2", "starsCount_1_2", "isFinished_1_2" };

    /// <summary>Map 1 played up to level 2 (3 stars, score 4) and the money given.</summary>
    static void SetProgress(int money) => EngineHost.Run(() => {
        Array.ForEach(Level2Keys, PlayerPrefs.DeleteKey);
        GameData.Save(1, 2, 3, 4);
        ProfileManager.Instance.Money = money;
    });

    /// <summary>The device forgets that progress, the money and its local save.</summary>
    static void Wipe() => EngineHost.Run(() => {
        Array.ForEach(Level2Keys, PlayerPrefs.DeleteKey);
        ProfileManager.Instance.Money = 0;
        File.Delete(LocalSave);
    });

    static void AssertProgressRestored(int money) => Assert.Equal(new[] { money, 2, 3, 4 },
        new[] { Money, GameData.GetMaxPlayedLevel(1), GameData.GetStarsCount(1, 2), GameData.GetScore(1, 2) });

    /// <summary>Waits for the "Great!!!" popup, checks its text and closes it.</summary>
    static void Great(string body) {
        App.Until(() => App.HasPopup("Great!!!"));
        Assert.Equal(body, App.Popup("Great!!!").body.text);
        App.Click(App.Popup("Great!!!").ok);
    }

    // Job 18: signed in from the settings, Save (which reads the cloud copy first) uploads progress
    // and money. Signed out, Load asks to sign in first ("Hold On!!!"): Cancel leaves it at that,
    // OK signs in and restores them into a device that lost them.
    [Fact]
    public void CloudSaveUploadsProgressAndLoadRestoresItAfterSigningIn() {
        Menu();
        Settings("GPGLogin");
        App.Until(() => PlayGamesHelper.Authenticated);
        SetProgress(777);
        Settings("SaveToCloud");
        Great("Saved to cloud successfully...");
        Assert.True(File.Exists(CloudSave));
        Assert.False(LoaderShown);

        EngineHost.Run(() => PlayGamesPlatform.Instance.SignOut());
        Wipe();
        Settings("LoadFromCloud");
        App.Click(App.Popup("Hold On!!!").cancel);
        App.Frames(3);
        Assert.False(PlayGamesHelper.Authenticated || App.HasPopup("Great!!!"));
        Settings("LoadFromCloud");
        App.Click(App.Popup("Hold On!!!").ok);
        Great("Restored from cloud successfully...");
        Assert.True(PlayGamesHelper.Authenticated);
        AssertProgressRestored(777);
        Assert.False(LoaderShown);
    }

    // Job 18: signed out, Save too asks to sign in first and then saves. A save is stamped with its
    // time; Load restores the cloud copy only when it is newer than the local save: the same copy is
    // kept, an older one, even of the same day, is replaced by the cloud copy.
    [Fact]
    public void CloudLoadRestoresOnlyACopyNewerThanTheLocalSave() {
        Menu();
        SetProgress(500);
        Settings("SaveToCloud");
        App.Click(App.Popup("Hold On!!!").ok);
        Great("Saved to cloud successfully...");
        Assert.True(PlayGamesHelper.Authenticated && File.Exists(CloudSave));
        EngineHost.Run(() => ProfileManager.Instance.Money = 20);
        Settings("LoadFromCloud");
        Great("Restored from cloud successfully...");
        Assert.Equal(20, Money);
        EngineHost.Run(() => {
            using (var file = File.Create(LocalSave)) {
                new BinaryFormatter().Serialize(file, new SaveGameData { Timestamp = DateTime.Today });
            }
        });
        Settings("LoadFromCloud");
        Great("Restored from cloud successfully...");
        Assert.Equal(500, Money);
        Assert.Equal(File.ReadAllBytes(CloudSave), File.ReadAllBytes(LocalSave));
    }

    // Job 19: from the settings: sign in (the player id is kept for the backend), then the
    // leaderboard and the achievements open.
    [Fact]
    public void PlayGamesSignInLeaderboardAndAchievementsFromSettings() {
        Menu();
        var games = PlayGamesPlatform.Instance;
        int boards = games.LeaderboardUIShown, achievements = games.AchievementsUIShown;
        Settings("GPGLogin");
        App.Until(() => PlayGamesHelper.Authenticated);
        App.Frames(1);
        Assert.Equal(PlayGamesAccount.Current.Id, PlayerPrefsX.GetString("SocialUserId"));
        Assert.False(LoaderShown);
        Settings("LeaderBoard", "Achievements");
        Assert.Equal(boards + 1, games.LeaderboardUIShown);
        Assert.Equal(achievements + 1, games.AchievementsUIShown);
    }

    // Job 19: signed out, unlocking, incrementing and the achievements button sign in first, then
    // report; when the sign-in is refused nothing is reported and the loader goes.
    [Fact]
    public void PlayGamesActionsSignedOutSignInFirstAndReportOnlyWhenSignedIn() {
        Menu();
        var games = PlayGamesPlatform.Instance;
        string first = Unique("a"), second = Unique("a"), counted = Unique("a");
        EngineHost.Run(() => PlayGamesHelper.UnlockAchievement(new List<string> { first, second }));
        App.Until(() => games.AchievementProgress.ContainsKey(second));
        Assert.Equal(new[] { 100.0, 100.0 }, new[] { games.AchievementProgress[first], games.AchievementProgress[second] });

        EngineHost.Run(() => {
            PlayGamesPlatform.Instance.SignOut();
            PlayGamesHelper.IncrementAchievement(counted, 2);
        });
        App.Until(() => games.AchievementSteps.ContainsKey(counted));
        Assert.Equal(2, games.AchievementSteps[counted]);
        EngineHost.Run(() => PlayGamesPlatform.Instance.SignOut());
        int shown = games.AchievementsUIShown;
        Settings("Achievements");
        App.Until(() => games.AchievementsUIShown == shown + 1);
        Assert.True(PlayGamesHelper.Authenticated);
        Assert.False(LoaderShown);

        EngineHost.Run(() => PlayGamesPlatform.Instance.SignOut());
        PlayGamesAccount.Current.AcceptsSignIn = false;
        string refused = Unique("a");
        Settings("GPGLogin");
        App.Frames(3);
        EngineHost.Run(() => PlayGamesHelper.UnlockAchievement(new List<string> { refused }));
        App.Frames(3);
        EngineHost.Run(() => PlayGamesHelper.IncrementAchievement(refused, 1));
        App.Frames(3);
        Assert.False(PlayGamesHelper.Authenticated || LoaderShown);
        Assert.False(games.AchievementProgress.ContainsKey(refused) || games.AchievementSteps.ContainsKey(refused));
    }

    /// <summary>A new player "Pat Player" with friends (name, level reached on map 1, total score); the
    /// backend holds the progress of those with a level.</summary>
    static FacebookAccount Facebook(params (string name, int level, int score)[] friends) {
        var me = new FacebookAccount { Id = Unique("fb"), Name = "Pat Player", Email = "pat@example.com" };
        lock (App.Backend) {
            foreach (var f in friends) {
                var friend = new FacebookAccount { Id = Unique("fb"), Name = f.name };
                me.Friends.Add(friend);
                if (f.level > 0) {
                    App.Backend.Users[friend.Id] = new Dictionary<string, string> { { "name", f.name } };
                    App.Backend.Progress[friend.Id] = new FBProgress { maxPlayedMapIndex = 1, maxPlayedLevel = f.level, totalScore = f.score };
                }
            }
        }
        return FacebookAccount.Current = me;
    }

    static void FacebookLogin() {
        bool done = false;
        EngineHost.Run(() => FBHelper.DoFBLogin(() => done = true));
        App.Until(() => done);
    }

    static FBProgress Uploaded(string id) {
        lock (App.Backend) {
            return App.Backend.Progress.TryGetValue(id, out var progress) ? progress : null;
        }
    }

    /// <summary>The profile's friend rows, top down: the text of each row's child.</summary>
    static string[] Rows(string child) {
        var content = GameObject.Find("ProfilePanel/Container/Content");
        return content == null ? new string[0]
            : content.transform.Cast<Transform>().Select(row => row.Find(child).GetComponent<Text>().text).ToArray();
    }

    // Job 20: logging in from the settings stores the player's details and progress on the backend
    // and shows the picture; the profile lists the friends who play, highest score first; the
    // "Facebook Connected!" confirm logs out.
    [Fact]
    public void FacebookLoginFromSettingsUploadsAndProfileListsFriendsByScore() {
        var menu = Menu();
        var me = Facebook(("Ann Lee", 1, 50), ("Bob Ray", 2, 120), ("Cy Ng", 0, 0), ("Dee Fox", 1, 80));
        var picture = menu.userPicture.transform.parent.gameObject;
        EngineHost.Run(() => ProfileManager.Instance.Score = 33);

        Settings("FBLogin");
        // The settings' loader stays until the friends' list is in.
        App.Until(() => picture.activeSelf && Uploaded(me.Id) != null && !LoaderShown);
        Assert.Equal(33, Uploaded(me.Id).totalScore);
        lock (App.Backend) {
            Assert.Equal("pat@example.com", App.Backend.Users[me.Id]["email"]);
        }
        Settings("Close");

        App.Click("Profile");
        App.Until(() => Rows("name").Length == 3 && !LoaderShown);
        Assert.Equal(new[] { "Bob Ray", "Dee Fox", "Ann Lee" }, Rows("name"));
        Assert.Equal(new[] { "120", "80", "50" }, Rows("score"));
        Assert.Equal("Logged in: Pat", App.Find<Text>("ProfilePanel/Container/CurrentUser").text);
        App.Click("ProfilePanel/Close");

        Settings("FBLogin");
        var confirm = App.Popup("Facebook Connected!");
        Assert.Equal("Logged in as : Pat\nDisconnect?", confirm.body.text);
        App.Click(confirm.ok);
        Assert.False(FBHelper.IsLoggedIn || picture.activeSelf);
    }

    // Job 20: logging in from the profile's own button lists the friends there; on the map the
    // levels friends reached show a friend, and a level's popup shows the best friend there.
    [Fact]
    public void FacebookFriendsShowOnTheMapAndInTheLevelPopup() {
        Menu();
        Facebook(("Ann Lee", 1, 50), ("Bob Ray", 2, 120), ("Dee Fox", 1, 80));
        App.Click("Profile");
        App.Click("ProfilePanel/FBLogin");
        App.Until(() => Rows("name").Length == 3 && !LoaderShown);
        Assert.Null(GameObject.Find("ProfilePanel/FBLogin"));
        App.Load("Map");
        Func<int, bool> friendOn = n => GameObject.Find("Level" + n + "/LevelStatus/fbFriend") != null;
        Assert.Equal(new[] { true, true, false }, new[] { friendOn(1), friendOn(2), friendOn(3) });
        App.Click("Level1/LevelStatus");
        App.Until(() => UnityEngine.Object.FindObjectOfType<FriendProgress>() != null);
        var progress = UnityEngine.Object.FindObjectOfType<FriendProgress>();
        Func<Transform, string> text = t => t.GetComponent<Text>().text;
        Assert.Equal(new[] { "Dee Fox", "80", "Pat Player" }, new[] { text(progress.friendName), text(progress.friendScore), text(progress.userName) });
    }

    // Job 20: when the backend can't be reached, logging in from the profile says no friends play
    // and the loader goes.
    [Fact]
    public void FacebookLoginWithoutTheBackendShowsNoFriends() {
        Menu();
        Facebook(("Ann Lee", 1, 50));
        string url = Constants.backEndUrl;
        Constants.backEndUrl = "http://127.0.0.1:1/";
        try {
            App.Click("Profile");
            App.Click("ProfilePanel/FBLogin");
            App.Until(() => GameObject.Find("ProfilePanel/Container/NoFriends") != null && !LoaderShown);
        } finally {
            Constants.backEndUrl = url;
        }
    }

    // Job 20: with a Facebook session kept from an earlier run, the settings open before the
    // player's picture has been fetched.
    [Fact]
    public void SettingsOpenBeforeTheFacebookPictureIsFetched() {
        Menu();
        Facebook();
        EngineHost.Run(() => FB.LogInWithReadPermissions());
        App.Frames(1);
        Settings();
        Assert.True(FBHelper.IsLoggedIn && GameObject.Find("SettingsPanel") != null);
    }

    // Jobs 20 and 19: a level's score gain uploads the player's progress to the backend and the new
    // total score to the Play Games leaderboard.
    [Fact]
    public void LevelScoreGainUploadsProgressAndLeaderboardScore() {
        Menu();
        var me = Facebook();
        EngineHost.Run(() => {
            PlayerPrefs.DeleteKey("score_1_6");
            ProfileManager.Instance.Score = 10;
        });
        FacebookLogin();
        EngineHost.Run(() => PlayGamesHelper.AuthenticateUser());
        App.Until(() => PlayGamesHelper.Authenticated && Uploaded(me.Id)?.totalScore == 10);
        EngineHost.Run(() => LevelManager.Instance.LoadLevel(1, 6));
        App.Until(() => App.HasPopup("Level 6"));
        App.Click(App.Popup("Level 6").ok);
        App.Until(() => GameObject.Find("Grid") != null);
        // The board reports the level's five words found.
        EngineHost.Run(() => LevelManager.Instance.UpdateScore(5));
        App.Until(() => Uploaded(me.Id).totalScore == 15);
        Assert.Equal(new[] { 15, 1 }, new[] { Uploaded(me.Id).totalScore, Uploaded(me.Id).maxPlayedMapIndex });
        Assert.True(Uploaded(me.Id).maxPlayedLevel >= 6);
        Assert.Equal(15L, PlayGamesPlatform.Instance.ReportedScores.Last().Value);
    }

    // Job 21: each share route carries the referral long link, which names this device as referrer.
    [Fact]
    public void ShareRoutesCarryTheReferralLink() {
        Menu();
        Facebook();
        FacebookLogin();
        AndroidDevice.Reset();
        string link = ReferralHandlerManager.Instance.CreateAndDisplayLongLink();
        Assert.Contains(Uri.EscapeDataString("invitedby=" + Utility.GetDeviceId()), link);
        string text = "I love this game.\n " + link;
        Func<string, string> esc = Uri.EscapeDataString;
        Action<string, string> opens = (button, url) => {
            App.Click("SharePanel/" + button);
            Assert.Equal(url, Application.OpenedUrls.Last());
        };

        App.Click("Share");
        opens("WhatsApp", "https://api.whatsapp.com/send?text=" + esc(text));
        opens("Twitter", "https://twitter.com/intent/tweet?text=" + esc(text));
        opens("GooglePlus", "https://plus.google.com/share?url=" + esc(link) + "&text=" + esc("I love this game."));
        opens("Mail", "mailto:?subject=" + esc("Download Mega Word Game!!") + "&body=" + esc(text));
        opens("Review", "https://play.google.com/store/apps/details?id=" + Application.identifier);

        App.Click("SharePanel/ShareIntent");
        var chooser = AndroidDevice.StartedActivities.Single();
        Assert.Equal("android.intent.action.CHOOSER", chooser.Action);
        var intent = (AndroidJavaObject)chooser.Extras["android.intent.extra.INTENT"];
        Assert.Equal(new[] { "android.intent.action.SEND", "text/plain" }, new[] { intent.Action, intent.Type });
        Assert.Equal(text, intent.Extras["android.intent.extra.TEXT"]);

        int requests = FB.AppRequests.Count;
        App.Click("SharePanel/Facebook");
        App.Click("SharePanel/Close");
        App.Click("Profile");
        App.Click("ProfilePanel/Invite");
        Assert.Equal(requests + 2, FB.AppRequests.Count);
        Assert.All(FB.AppRequests.Skip(requests), r => Assert.Equal("Come play this great game!" + link, r));

        // Nothing in the game's screens calls the app invite; it is called as the game offers it.
        EngineHost.Run(ShareAndInvite.FBAppInvite);
        Assert.Equal(new Uri(link), FB.AppInvites.Last());
    }

    static string Stored(string path) => FirebaseDatabase.DefaultInstance.GetReference(path).GetValueAsync().Result.Value?.ToString();

    static void Store(string path, object value) => FirebaseDatabase.DefaultInstance.GetReference(path).SetValueAsync(value);

    static Popup Referral(string body) {
        App.Until(() => App.Popups().Any(p => p.title != null && p.title.text == "Awesome!!!" && p.body.text.Contains(body)));
        return App.Popup("Awesome!!!");
    }

    // Job 22: a friend's invite link opened on a new device records the friend as referrer; the new
    // player's record names them, their count goes up by one, and the welcomed player gets 100 in
    // the Menu.
    [Fact]
    public void InviteLinkRecordsTheReferrerAndPaysTheNewPlayer() {
        Menu();
        string me = Utility.GetDeviceId(), friend = Unique("uid");
        EngineHost.Run(() => {
            FirebaseDatabase.DefaultInstance.Clear();
            PlayerPrefs.DeleteKey("PlayerCreated");
            PlayerPrefs.DeleteKey("ReferrerUID");
            Store("/users/" + friend + "/Refer_count", 4);
        });
        DynamicLinks.Receive(new Uri(ReferralHandlerManager.Instance.CreateAndDisplayLongLink().Replace(me, friend)));
        App.Frames(1);
        Assert.Equal(friend, PlayerPrefsX.GetString("ReferrerUID"));
        EngineHost.Run(() => ProfileManager.Instance.ShowWelcomeGiftPopup());
        App.Click(App.Popup("Welcome Bonus!").ok);
        EngineHost.Run(() => {
            ProfileManager.Instance.Money = 1000;
            ReferralHandlerManager.Instance.AfterLogIn();
        });
        var popup = Referral("Play alongside your friend!");
        App.Until(() => Stored("/users/" + friend + "/Refer_count") == "5");
        Assert.Equal(new[] { friend, "0" }, new[] { Stored("/users/" + me + "/Refer_by"), Stored("/users/" + me + "/Refer_count") });
        Assert.True(PlayerPrefsX.HasKey("PlayerCreated"));
        App.Click(popup.ok);
        Assert.Equal(1100, Money);
    }

    // Job 22: a referrer's count of friends who joined turns into one "(n X 100)" popup in the Menu
    // whose OK pays n x 100; the count goes back to 0.
    [Fact]
    public void ReferralCountPaysTheReferrerInTheMenu() {
        Menu();
        string me = Utility.GetDeviceId();
        EngineHost.Run(() => {
            FirebaseDatabase.DefaultInstance.Clear();
            PlayerPrefsX.SetInt("PlayerCreated", 1);
            Store("/users/" + me + "/Refer_by", "");
            Store("/users/" + me + "/Refer_count", 2);
            ProfileManager.Instance.Money = 50;
            ReferralHandlerManager.Instance.AfterLogIn();
        });
        var popup = Referral("(2 X 100)");
        Assert.Equal("0", Stored("/users/" + me + "/Refer_count"));
        App.Click(popup.ok);
        Assert.Equal(250, Money);
    }

    static void Push(string action) {
        FirebaseMessaging.Deliver(new FirebaseMessage {
            Data = new Dictionary<string, string> { { "message", "{\"params\":{\"popup_action\":\"" + action + "\"}}" } }
        });
        App.Frames(1);
    }

    static void NoPushPending(int money) {
        EngineHost.Run(() => {
            PlayerPrefs.DeleteKey("PushNotifAction");
            ProfileManager.Instance.Money = money;
        });
        AndroidDevice.Reset();
    }

    // Job 23: money messages show notifications, and at the next scene load "free coins" popups,
    // newest first, one after the other: OK pays, a dismissed one pays nothing; each shows once.
    [Fact]
    public void PushMessagesShowNotificationsAndPayAtTheNextScene() {
        Menu();
        NoPushPending(10);
        Push("money|100");
        Push("money|50");
        Assert.Equal(2, AndroidDevice.ShownNotifications.Count);
        Assert.Equal("com.google.firebase.MessagingUnityPlayerActivity", AndroidDevice.ShownNotifications[0][0]);
        Assert.Contains("money|100", AndroidDevice.ShownNotifications[0][1]);
        Assert.False(App.HasPopup("Awesome!!"));
        App.Load("Map");
        Assert.Equal("You have got free coins...", App.Popup("Awesome!!").body.text);
        App.Click(App.Popup("Awesome!!").cancel);
        Assert.Equal(10, Money);
        App.Click(App.Popup("Awesome!!").ok);
        Assert.Equal(110, Money);
        App.Load("Menu");
        Assert.False(App.HasPopup("Awesome!!"));
    }

    // Job 23: pausing schedules comeback reminders for 1, 2 and 3 days; resuming cancels them.
    [Fact]
    public void PausingSchedulesThreeRemindersAndResumingCancelsThem() {
        Menu();
        AndroidDevice.Reset();
        EngineHost.Pause(true);
        Assert.Equal(new[] { 1, 2, 3 }, AndroidDevice.ScheduledNotifications.Keys.OrderBy(id => id));
        foreach (var reminder in AndroidDevice.ScheduledNotifications) {
            Assert.Equal(new object[] { reminder.Key * 86400000L, "Come Back!!!" }, reminder.Value.Skip(1).Take(2));
        }
        EngineHost.Pause(false);
        Assert.Empty(AndroidDevice.ScheduledNotifications);
    }
}

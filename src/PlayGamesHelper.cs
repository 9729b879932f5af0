/*
 * Wraps Google Play Games sign-in and social features in static methods. AuthenticateUser shows a
 * loader, configures and activates the platform, then hands off to DoGoogleLogin, which signs in,
 * saves a flag and the user id to PlayerPrefsX, and hides the loader. Each leaderboard, score and
 * achievement method checks Authenticated first. If the user is not signed in, it authenticates
 * and passes itself as the success callback, so the request runs again after sign-in.
 * RequestForLogin asks through a confirm popup and clears AskForLogin whichever way the user
 * answers.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

using UnityEngine.Events;

using GooglePlayGames;
using GooglePlayGames.BasicApi;

using System.Collections.Generic;

public class PlayGamesHelper {

    private static string leaderboardId = "YOUR_LEADERBOARD_ID";
    private static PlayGamesClientConfiguration config;

    public static bool AskForLogin = true;

    public static bool Authenticated { get { return PlayGamesPlatform.Instance.localUser.authenticated; } }

    public static void AuthenticateUser(UnityAction onSuccess = null, UnityAction onFailure = null) {

        //Promt loader
        LoaderManager.Instance.EnableLoader(GameObject.Find("Canvas"), LoaderManager.LoaderType.SimpleLoader);

        PlayGamesPlatform.DebugLogEnabled = false;
        // The client is configured with email scope only when not yet signed in, but Activate
        // always runs so that calls through Social go to Play Games.
        if (!PlayGamesPlatform.Instance.localUser.authenticated) {
            config = new PlayGamesClientConfiguration.Builder()
                .RequestEmail()
                    .Build();
            PlayGamesPlatform.InitializeInstance(config);
        }
        PlayGamesPlatform.Activate();

        DoGoogleLogin(onSuccess, onFailure);
    }

    public static void DoGoogleLogin(UnityAction onSuccess = null, UnityAction onFailure = null) {
        // When already signed in, this only hides the loader that AuthenticateUser enabled, and
        // neither callback runs.
        if (!Social.localUser.authenticated) {
            Social.localUser.Authenticate((bool success) => {
                if (success) {
                    SELVILINDebug.Log("Google Play Logged in");
                    // The flag is written only on the first successful login, while SocialUserId
                    // is rewritten on every login.
                    if (!PlayerPrefsX.HasKey("PlayGamesAuthenticated"))
                        PlayerPrefsX.SetBool("PlayGamesAuthenticated", true);
                    PlayerPrefsX.SetString("SocialUserId", PlayGamesHelper.GetSocialUserId());
                    if (onSuccess != null)
                        onSuccess();
                }
                else {
                    if (onFailure != null)
                        onFailure();
                    SELVILINDebug.Log("Google Play Login failed");      
                }
                // Runs after either callback, so the loader stays up until success or failure has
                // been handled.
                LoaderManager.Instance.DisableLoader();
            });
        }
        else
            LoaderManager.Instance.DisableLoader();
    }

    public static void RequestForLogin() {
        if (!Authenticated) {
            Popup popup = Popup.Confirm(GameObject.Find("Canvas"),
                    "Hey!",
                    "Do you want to sign in?\n\n" +
                    "It will: \n" + " <color=#cccccc>- Save your progress.</color>\n" +
                    " <color=#cccccc>- Send referral to your friends and earn rewards.</color> \n" +
                    " <color=#cccccc>- Unlock Achievements.</color>\n\n" +
                    "You can also sign in later from Settings.",
                    () => {
                        AskForLogin = false;
                        // After sign-in, a cloud load is tried. The welcome gift appears if that
                        // load fails or if sign-in itself fails.
                        PlayGamesHelper.AuthenticateUser(() => {
                            GameData.LoadFromCloud(false, (success) => {
                                if (!success)
                                    ProfileManager.Instance.ShowWelcomeGiftPopup();
                            });
                        }, ProfileManager.Instance.ShowWelcomeGiftPopup);
                    },
                    () => {
                        // Declining shows the welcome gift straight away, with no sign-in attempt.
                        AskForLogin = false;
                        ProfileManager.Instance.ShowWelcomeGiftPopup();
            });
            popup.SetFontSize(Popup.Element.Body, 40);
            popup.SetPopupHeight(450f);
        }
    }

    #region Auth Tokens
    public static string GetSocialUserId() {
        return Social.localUser.id;
    }
    public static string GetIdToken() {
        return ((PlayGamesLocalUser)Social.localUser).GetIdToken();
    }
    public static string GetAccessToken() {
        // Returns the server auth code from the platform instance.
        return ((PlayGamesPlatform)PlayGamesPlatform.Instance).GetServerAuthCode();
    }
    public static string GetEmail() {
        return ((PlayGamesLocalUser)Social.localUser).Email;
    }
    #endregion

    public static void AddScoreToLeaderboard(int score) {
        if (!Authenticated)
            AuthenticateUser(() => {
                AddScoreToLeaderboard(score);
            });
        else
            Social.ReportScore(score, leaderboardId, (bool success) => { });
    }

    public static void LeaderBoard() {
        SELVILINDebug.Log("Leaderboard shown");
        if (!Authenticated)
            AuthenticateUser(LeaderBoard);
        else
            Social.ShowLeaderboardUI();
    }

    public static void Achievements() {
        SELVILINDebug.Log("Achievements shown");
        if (!Authenticated)
            AuthenticateUser(Achievements);
        else
            Social.ShowAchievementsUI();
    }

    public static void UnlockAchievement(List<string> ids) {
        if (!Authenticated)
            AuthenticateUser(() => {
                UnlockAchievement(ids);
            });
        else {
            // Each id is reported at 100 percent progress, which unlocks it. Results are ignored,
            // and an empty list reports nothing.
            foreach (string id in ids)
                Social.ReportProgress(id, 100.0f, (bool success) => { });
        }
    }

    public static void IncrementAchievement(string id, int stepsToIncrease) {
        if (!Authenticated)
            AuthenticateUser(() => {
                IncrementAchievement(id, stepsToIncrease);
            });
        else
            PlayGamesPlatform.Instance.IncrementAchievement(id, stepsToIncrease, (bool success) => { });
    }
}

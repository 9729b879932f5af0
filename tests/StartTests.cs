/*
 * Drives the app through start-up scenarios as xUnit facts. Each fact first calls App.Boot or
 * App.Load, then queues work on the engine with EngineHost.Run, and waits with App.Until or
 * App.Frames before it asserts. The facts share global singletons such as ProfileManager,
 * PlayGamesPlatform and the backend. So each one sets the sign-in state, money or version it
 * relies on, and the version changes are undone in finally blocks.
 */
using System.IO;
using System.Linq;
using Firebase.Messaging;
using GooglePlayGames;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 1-3: the start up to the Menu, the forced update and the first launch.
/// </summary>
public class StartTests {
    [Fact]
    public void StartReachesTheMenuAfterTheTokenTheBackendAndThePreload() {
        // Boot itself runs the first scene until the Menu is up.
        App.Boot();

        Assert.False(string.IsNullOrEmpty(App.BootTip));
        Assert.True(App.Backend.FcmTokens.ContainsKey(FirebaseMessaging.Token));
        // The preload holds exactly twelve sprites, and none of the slots is left null.
        Assert.Equal(12, LoaderManager.Instance.sprites.Count(s => s != null));
        // The bar follows the preload: 11 of the 12 sprites are in while the last one loads.
        Assert.Equal(11f / 12, App.BootProgress, 3);
        // Once the preload is done, no clone of the resource loader is left in the scene.
        Assert.Null(GameObject.Find("ResourceLoader(Clone)"));
        Assert.NotNull(Object.FindObjectOfType<BackButtonManager>());
        Assert.NotNull(NativeOSFeatures.Instance);
    }

    [Fact]
    public void NewerBackendVersionAsksForTheUpdateAndQuits() {
        App.Boot();
        // The version is set far above the app's own version, so storing the token makes the build
        // look outdated.
        App.Backend.Version = "99.0";
        try {
            // Quits are compared as a difference from this count, so quits from earlier facts
            // don't affect the result.
            int quits = Application.QuitCount;
            EngineHost.Run(() => BackendHelper.StoreFcmToken("token"));
            App.Until(() => App.Popups().Any(p => p.title.text == "Alert!"));

            App.Click(App.Popup("Alert!").ok);

            // The OK button opens the store page for this app's identifier.
            Assert.Equal("https://play.google.com/store/apps/details?id=" + Application.identifier, Application.OpenedUrls.Last());
            Assert.Equal(quits + 1, Application.QuitCount);
        } finally {
            App.Backend.Version = Application.version;
        }
    }

    [Fact]
    public void OlderBackendVersionLetsPlayGoOn() {
        App.Boot();
        App.Backend.Version = "0.1";
        try {
            // The flag is set true first, so the wait below ends only when the version check has
            // actually run and cleared it. Without this, the wait would pass at once.
            BackendHelper.updateAvailable = true;
            EngineHost.Run(() => BackendHelper.StoreFcmToken("token"));
            App.Until(() => !BackendHelper.updateAvailable);

            Assert.DoesNotContain(App.Popups(), p => p.title.text == "Alert!");
        } finally {
            App.Backend.Version = Application.version;
        }
    }

    [Fact]
    public void FirstLaunchAsksToSignInAndDecliningGivesTheWelcomeGift() {
        App.Boot();
        Assert.Contains("Hey!", App.BootPopups);
        App.Load("Menu");
        // Signing out makes RequestForLogin treat this as a first launch and show the "Hey!"
        // sign-in prompt.
        PlayGamesPlatform.Instance.SignOut();
        // The balance starts at 105, so adding 1,000 would give 1,105.
        ProfileManager.Instance.Money = 105;

        EngineHost.Run(() => PlayGamesHelper.RequestForLogin());
        App.Click(App.Popup("Hey!").cancel);
        App.Click(App.Popup("Welcome Bonus!").ok);

        // The gift sets the balance to exactly 1,000, whatever it was.
        Assert.Equal(1000, ProfileManager.Instance.Money);
        Assert.True(ProfileManager.Instance.WelcomeMoneyAdded);
    }

    [Fact]
    public void SigningInAtFirstLaunchRestoresTheCloudSave() {
        App.Load("Menu");
        PlayGamesAccount.Current.AcceptsSignIn = true;
        EngineHost.Run(() => PlayGamesHelper.AuthenticateUser());
        App.Until(() => PlayGamesHelper.Authenticated);
        ProfileManager.Instance.Money = 4321;
        // A known balance of 4,321 goes to the cloud while the user is signed in.
        EngineHost.Run(() => GameData.SaveToCloud());
        App.Frames(5);
        PlayGamesPlatform.Instance.SignOut();
        // The local save file and the balance are wiped, so only the cloud save can bring 4,321
        // back.
        File.Delete(Application.persistentDataPath + "/savedGames.gd");
        ProfileManager.Instance.Money = 0;

        EngineHost.Run(() => PlayGamesHelper.RequestForLogin());
        App.Click(App.Popup("Hey!").ok);
        App.Until(() => ProfileManager.Instance.Money == 4321);

        // When the cloud save is restored, the welcome gift is skipped.
        Assert.DoesNotContain(App.Popups(), p => p.title.text == "Welcome Bonus!");
    }
}

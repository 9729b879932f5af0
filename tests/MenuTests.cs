using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using com.rjs.dailyrewards;
using Xunit;

/// <summary>
/// Jobs 4 (Menu), 17 (Shop), 24 (Spin wheel), 25 (Money bag and score board), 26 (Dictionary check)
/// and 28 (Native features screen), and the rules they rest on.
/// </summary>
public class MenuTests : IDisposable {
    int errors0 = EngineHost.Exceptions.Count;

    /// <summary>No game code threw while the test ran; the stand-in settings go back.</summary>
    public void Dispose() {
        TimedRewards.ClockOffset = TimeSpan.Zero;
        Advertisement.AdAvailable = true;
        Assert.Empty(EngineHost.Exceptions.Skip(errors0));
    }

    /// <summary>Loads scene with sound and music on, the money and score given.</summary>
    MenuViewController Open(string scene = "Menu", int money = 0, int score = 0) {
        App.Boot();
        EngineHost.Run(() => {
            var settings = ProfileManager.Instance.Settings;
            settings.MusicEnabled = settings.SoundEnabled = settings.NotificationEnabled = true;
            ProfileManager.Instance.Money = money;
            ProfileManager.Instance.Score = score;
        });
        errors0 = EngineHost.Exceptions.Count;
        App.Load(scene);
        AudioSource.OneShots.Clear();
        return UnityEngine.Object.FindObjectOfType<MenuViewController>();
    }

    /// <summary>Taps a toggle: its state flips.</summary>
    static void Flip(Toggle toggle) {
        Assert.True(toggle.gameObject.activeInHierarchy);
        EngineHost.Run(() => toggle.isOn = !toggle.isOn);
        App.Frames(1);
    }

    static bool MusicPlaying() {
        return SoundManager.Instance.GetComponents<AudioSource>().First(a => a.loop).isPlaying;
    }

    /// <summary>The shop row whose title starts with title.</summary>
    static Button Item(MenuViewController menu, string title) {
        return menu.shopPanel.GetComponentsInChildren<Button>()
            .First(b => b.transform.Find("item/title")?.GetComponent<Text>().text.StartsWith(title) == true);
    }

    static void ClosePopup(string title) {
        App.Click(App.Popup(title).ok);
        App.Frames(1);
    }

    // Job 4: each panel opens and closes by its buttons and by the back key; the exit panel opens;
    // Play goes to the Map.
    [Fact]
    public void MenuPanelsOpenAndCloseAndPlayGoesToTheMap() {
        var menu = Open();
        var panels = new[] {
            Tuple.Create("Settings", menu.settingsPanel, "SettingsPanel/Close"),
            Tuple.Create("Shop", menu.shopPanel, "ShopPanel/Panel/Footer"),
            Tuple.Create("Profile", menu.profilePanel, "ProfilePanel/Close"),
            Tuple.Create("Share", menu.sharePanel, "SharePanel/Close"),
        };
        foreach (var p in panels) {
            App.Click(p.Item1);
            Assert.True(p.Item2.activeSelf, p.Item1 + " opens");
            App.Click(p.Item3);
            Assert.False(p.Item2.activeSelf, p.Item1 + " closes");
            App.Click(p.Item1);
            App.Back();
            Assert.False(p.Item2.activeSelf, p.Item1 + " closes by back");
        }
        App.Click("Exit");
        Assert.True(menu.exitPanel.activeSelf);

        App.Click("Play");
        App.Until(() => SceneManager.GetActiveScene().name == "Map");
    }

    // Job 4: the settings toggles persist, music follows its toggle, feedback opens a mail.
    [Fact]
    public void SettingsTogglesPersistAndFeedbackOpensAMail() {
        var menu = Open();
        App.Click("Settings");
        Assert.True(menu.musicToggle.isOn && menu.soundToggle.isOn && menu.notificationToggle.isOn);
        Assert.True(MusicPlaying());

        Flip(menu.musicToggle);
        Flip(menu.soundToggle);
        Flip(menu.notificationToggle);
        Assert.False(PlayerPrefsX.GetBool("musicEnabled", true));
        Assert.False(PlayerPrefsX.GetBool("soundEnabled", true));
        Assert.False(PlayerPrefsX.GetBool("notificationEnabled", true));
        Assert.False(MusicPlaying());

        App.Click("SettingsPanel/Close");
        App.Click("Settings");
        Assert.False(menu.musicToggle.isOn || menu.soundToggle.isOn || menu.notificationToggle.isOn);
        Flip(menu.musicToggle);
        Assert.True(MusicPlaying());
        Assert.True(PlayerPrefsX.GetBool("musicEnabled", false));

        App.Click("Feedback");
        Assert.StartsWith("mailto:" + Constants.feedbackMail + "?subject=", Application.OpenedUrls.Last());
    }

    // Job 17: billing answers unpaid, so a catalog item fails with its reason; a paid one adds its
    // bananas.
    [Fact]
    public void ShopCatalogPurchaseFailsUnpaidAndPaysWhenApproved() {
        var menu = Open(money: 100);
        App.Click("Shop");
        var small = Item(menu, "Small Pack");
        Assert.Equal("selvilin_5000_bananas", small.GetComponent<IAPButton>().productId);

        App.Click(small);
        App.Frames(1);
        Assert.Equal("There was a problem with the payment", App.Popup("Purchase Failed!").body.text);
        ClosePopup("Purchase Failed!");
        Assert.Equal(100, ProfileManager.Instance.Money);

        IAPButton.ApproveNextPurchase();
        App.Click(small);
        App.Frames(1);
        Assert.Equal(5100, ProfileManager.Instance.Money);
        Assert.Empty(App.Popups());
    }

    // Job 17: the free reward is claimable when its timer is out, pays, then counts down.
    [Fact]
    public void ShopTimedRewardIsClaimedThenCountsDown() {
        var menu = Open(money: 0);
        EngineHost.Run(() => PlayerPrefs.DeleteKey("TimedRewardsLastClaim"));
        App.Click("Shop");
        App.Frames(1);
        var claim = Item(menu, "Tap To Claim");
        Assert.True(claim.interactable);

        App.Click(claim);
        App.Frames(1);
        Assert.Equal(100, ProfileManager.Instance.Money);
        Assert.False(claim.interactable);
        Assert.StartsWith("Wait For ", claim.transform.Find("item/title").GetComponent<Text>().text);

        TimedRewards.ClockOffset = TimeSpan.FromSeconds(Constants.freeRewardTime);
        App.Frames(2);
        Assert.True(claim.interactable);
    }

    // Job 17: the video reward pays after a watched ad or says there is none; hints are bought
    // with bananas, or refused with too few.
    [Fact]
    public void ShopVideoRewardAndHintsPayOrRefuse() {
        var menu = Open(money: 60);
        int hints = ProfileManager.Instance.Hint;
        App.Click("Shop");

        App.Click(Item(menu, "See Video"));
        App.Frames(1);
        Assert.Equal(110, ProfileManager.Instance.Money);
        Advertisement.AdAvailable = false;
        App.Click(Item(menu, "See Video"));
        Assert.StartsWith("No video to show", App.Popup("Oops !!!").body.text);
        ClosePopup("Oops !!!");
        Assert.Equal(110, ProfileManager.Instance.Money);

        App.Click(Item(menu, "Hint(s): 1"));
        ClosePopup("Awesome !!!");
        Assert.Equal(hints + 1, ProfileManager.Instance.Hint);
        Assert.Equal(60, ProfileManager.Instance.Money);
        App.Click(Item(menu, "Hint(s): 5"));
        ClosePopup("Oops !!!");
        Assert.Equal(hints + 1, ProfileManager.Instance.Hint);
        Assert.Equal(60, ProfileManager.Instance.Money);
    }

    // Job 24: the wheel opens with its free spin, spins to the picked prize (here the only one
    // with a chance), saves it and closes.
    [Fact]
    public void SpinWheelTurnsToThePickedPrizeSavesItAndCloses() {
        Open();
        EngineHost.Run(() => PlayerPrefs.DeleteKey("SpinWheelGiftCoins"));
        App.Click("Spin");
        var wheel = UnityEngine.Object.FindObjectOfType<SpinWheelController>();
        Assert.Equal(1, wheel.numberAttempts);
        foreach (var item in wheel.numberOfItems) {
            item.ProbabilityPercent = item.ID == 6 ? 100 : 0;
        }
        var spin = wheel.spinButton.GetComponent<Button>();

        App.Click(spin);
        Assert.False(spin.interactable);
        App.Until(() => PlayerPrefs.HasKey("SpinWheelGiftCoins"));
        Assert.Equal(100000, PlayerPrefs.GetInt("SpinWheelGiftCoins"));
        Assert.Equal(225, wheel.pointer.eulerAngles.z, 0);
        App.Until(() => wheel == null, 40);
    }

    // Job 24 rule: the pick indexes the items sorted by chance, follows the chances, and chances
    // over 1 in total are refused.
    [Fact]
    public void ProbabilityPickFollowsTheSortedChances() {
        var items = new[] { 0f, 25, 75 }.Select((p, i) => new SpinWheelItem { ID = i, ProbabilityPercent = p }).ToArray();
        int[] picked = new int[3];
        for (int n = 0; n < 2000; n++) {
            picked[items[ProbabilityController.ChoiceRandom(items)].ID]++;
        }
        Assert.Equal(new[] { 2, 1, 0 }, items.Select(i => i.ID));
        Assert.Equal(0, picked[0]);
        Assert.InRange(picked[2] / 2000f, 0.7f, 0.8f);
        Assert.ThrowsAny<Exception>(() => ProbabilityController.GetRandom(new[] { 0.6f, 0.5f }));
    }

    // Job 25: the shop's money bag and the profile's score board show the current values and
    // animate when they change.
    [Fact]
    public void MoneyBagAndScoreBoardShowAndAnimateChanges() {
        var menu = Open(money: 1000, score: 40);
        App.Click("Shop");
        App.Frames(2);
        var bag = menu.shopPanel.GetComponentInChildren<MoneyBag>();
        Assert.Equal("1000", bag.moneyText.text);
        Assert.NotSame(bag.specialSprite, bag.moneyIcon.sprite);
        AudioSource.OneShots.Clear();

        EngineHost.Run(() => ProfileManager.Instance.AddMoney(250));
        App.Until(() => bag.moneyText.text == "1250", 20);
        Assert.Same(bag.specialSprite, bag.moneyIcon.sprite);
        Assert.Contains(AudioSource.OneShots, c => c.name == "Money");

        App.Click("ShopPanel/Panel/Footer");
        App.Click("Profile");
        App.Frames(2);
        var board = menu.profilePanel.GetComponentInChildren<ScoreBoard>();
        Assert.Equal("40", board.scoreText.text);
        EngineHost.Run(() => ProfileManager.Instance.AddScore(5));
        App.Until(() => board.scoreText.text == "45", 20);
        Assert.Same(board.specialSprite, board.scoreIcon.sprite);
    }

    // Job 26: the Demo scene says whether the typed word is in the dictionary.
    [Fact]
    public void DemoChecksTypedWordsAgainstTheDictionary() {
        Open("Demo");
        var input = App.Find<InputField>("Input");
        var answer = App.Find<Text>("DebugText");

        input.text = "Apple";
        App.Click("Check");
        Assert.Equal("True", answer.text);
        input.text = "qzxvw";
        App.Click("Check");
        Assert.Equal("False", answer.text);
    }

    // Job 28: the Test scene shares, opens the web view and schedules notifications on the device.
    [Fact]
    public void TestSceneDrivesTheDeviceBridge() {
        Open("Test");
        AndroidDevice.Reset();

        App.Click("Share");
        var chooser = AndroidDevice.StartedActivities.Single();
        Assert.Equal("android.intent.action.CHOOSER", chooser.Action);
        var intent = (AndroidJavaObject)chooser.Extras["android.intent.extra.INTENT"];
        Assert.Equal("Share Body, I love this app.\n http://www.puzzleapp.example", intent.Extras["android.intent.extra.TEXT"]);

        App.Click("StartWebView");
        Assert.Equal("android.intent.action.VIEW", AndroidDevice.StartedActivities.Last().Action);

        App.Click("EnableDeviceNotification");
        var scheduled = AndroidDevice.ScheduledNotifications;
        Assert.Equal(new[] { 1, 2, 3 }, scheduled.Keys.OrderBy(k => k));
        Assert.Equal(new object[] { 120000L, 240000L, 480000L }, scheduled.OrderBy(e => e.Key).Select(e => e.Value[1]));
        App.Click("ShowNotification");
        Assert.Equal(3, scheduled.Count);
        Assert.Equal(0L, scheduled[3][1]);
        Assert.Equal("Just a notification", scheduled[3][3]);
    }
}

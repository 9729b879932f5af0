using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 6 (Map), 7 (Unlock all levels) and 8 (Level start), and the unlock rules they rest on.</summary>
public class MapTests {
    /// <summary>Clears saved progress, sets the state given, and opens the Map.</summary>
    static void Open(Action setup = null) {
        App.Boot();
        EngineHost.Run(() => {
            PlayerPrefs.DeleteAll();
            setup?.Invoke();
        });
        App.Load("Map");
    }

    static LevelSelectionLogic Map() {
        return UnityEngine.Object.FindObjectOfType<LevelSelectionLogic>();
    }

    static Level Level(int n) {
        return Map().levelList[n - 1];
    }

    static void ClickLevel(int n) {
        App.Click(Level(n).levelStatus);
    }

    static string[] Statuses() {
        return Map().levelList.Select(l => l.levelStatus.image.sprite.name).ToArray();
    }

    /// <summary>The content sits where ScrollReposition puts it for level n's page.</summary>
    static void AssertScrolledTo(int n) {
        var page = Level(n).page.GetComponent<RectTransform>();
        Assert.Equal(page.rect.height - page.anchoredPosition.y, Map().scrollRect.content.anchoredPosition.y);
    }

    static string Theme(Popup popup) {
        return popup.popupTransform.Find("Theme").GetComponent<Text>().text;
    }

    static string[] Rows(Popup popup) {
        return popup.body.GetComponentsInChildren<Target>().Select(t => t.text.GetComponent<Text>().text).ToArray();
    }

    /// <summary>Waits until the Map was built again (the old logic destroyed, a new one up).</summary>
    static void AwaitRebuilt(LevelSelectionLogic old) {
        App.Until(() => old == null && Map() != null && SceneManager.GetActiveScene().name == "Map");
        App.Frames(2);
    }

    // Job 6: saved progress shows per level; the view scrolls to the current level; an unlocked
    // level opens its targets. Level 3 was played but lost (0 stars): it stays current.
    [Fact]
    public void MapShowsSavedProgressAndOpensTargets() {
        Open(() => {
            GameData.Save(1, 1, 3, 300);
            GameData.Save(1, 2, 2, 200);
            GameData.Save(1, 3, 0, 50);
        });

        Assert.Equal(new[] { "LevelUnlocked", "LevelUnlocked", "LevelCurrent", "LevelLocked", "LevelLocked", "LevelLocked", "LevelLocked" }, Statuses());
        Assert.Equal("Stars3", Level(1).stars.sprite.name);
        Assert.Equal("Stars2", Level(2).stars.sprite.name);
        Assert.Null(Level(3).stars.sprite);
        Assert.Equal("LevelCurrentPressed", Level(3).levelStatus.spriteState.pressedSprite.name);
        Assert.True(Level(3).background2Image.enabled && !Level(3).background1Image.enabled);
        Assert.Equal("4", Level(4).levelText.text);
        AssertScrolledTo(3);

        ClickLevel(1);
        var popup = App.Popup("Level 1");
        Assert.Equal("(Animals)", Theme(popup));
        Assert.Equal(new[] { "Find 5 Words", "Use Maximum 2 Hints" }, Rows(popup));
    }

    // Job 7: a locked level offers the unlock; the shop opens from it; too few bananas alerts;
    // paying deducts the price and rebuilds the map with every level unlocked.
    [Fact]
    public void LockedLevelUnlocksAllLevelsForBananas() {
        int price = Constants.unlockAllLevelsPrice;
        Open(() => ProfileManager.Instance.Money = price - 1);
        Assert.Equal("LevelLocked", Statuses()[3]);

        ClickLevel(4);
        var offer = App.Popup("Oops!");
        Assert.Contains("Level 4 is locked.", offer.body.text);
        Assert.Contains(price.ToString("n0") + " bananas", offer.body.text);

        App.Click(offer.popupTransform.Find("OpenShop").GetComponent<Button>());
        var shop = GameObject.Find("ShopPanel(Clone)");
        Assert.True(shop != null && shop.activeInHierarchy, "the shop did not open");
        App.Click(shop.transform.Find("Panel/Footer").GetComponent<Button>());
        Assert.False(shop.activeInHierarchy);

        App.Click(offer.ok);
        var alert = App.Popup("Oops!");
        Assert.Equal("You don't have enough banana!!!", alert.body.text);
        Assert.Equal(price - 1, ProfileManager.Instance.Money);
        Assert.False(GameData.GetIsAllLevelsUnlocked(1));
        App.Click(alert.ok);

        EngineHost.Run(() => ProfileManager.Instance.Money = price + 5);
        var before = Map();
        ClickLevel(4);
        App.Click(App.Popup("Oops!").ok);
        AwaitRebuilt(before);
        Assert.Equal(5, ProfileManager.Instance.Money);
        Assert.All(Statuses(), s => Assert.Equal("LevelUnlocked", s));
        Assert.All(Map().levelList, l => Assert.Equal("Stars0", l.stars.sprite.name));
    }

    // Job 8: the level's JSON gives the targets popup; Cancel stays on the Map; OK loads the
    // game scene and starts the timer of a timed level.
    [Fact]
    public void LevelStartsFromItsTargetsPopup() {
        Open(() => {
            for (int n = 1; n <= 4; n++) GameData.Save(1, n, 3, 100);
        });
        var map = Map();

        ClickLevel(5);
        var popup = App.Popup("Level 5");
        Assert.Equal("(Colors)", Theme(popup));
        Assert.Equal(new[] { "Find 5 Words", "Use Maximum 1 Hints", "Time: 60 Seconds" }, Rows(popup));
        App.Click(popup.cancel);
        App.Frames(20);
        Assert.Empty(App.Popups());
        Assert.Equal("Map", SceneManager.GetActiveScene().name);
        Assert.True(map != null, "Cancel reloaded the Map");

        ClickLevel(5);
        App.Click(App.Popup("Level 5").ok);
        try {
            App.Until(() => SceneManager.GetActiveScene().name == "WordFinder");
            App.Until(() => GameObject.Find("ProgressLoader(Clone)") != null);
            App.Until(() => LevelManager.Instance.Seconds < 60, 200);
            Assert.Equal(5, LevelManager.Instance.CurrentLevel);
        } finally {
            // Leaves no running timer or board back-key entry behind for other tests.
            EngineHost.Run(() => {
                LevelManager.Instance.StopCoroutine("TimerOperation");
                BackButtonManager.Instance.DeregisterForBackButton("Map");
            });
        }
    }

    // Rule: with all levels bought, the last played level is current (even with later levels
    // unlocked) and the view scrolls to it; a level past the last level file says so.
    [Fact]
    public void AllUnlockedMakesLastPlayedLevelCurrent() {
        Open(() => {
            GameData.SetIsAllLevelsUnlocked(1);
            GameData.Save(1, 4, 2, 100);
        });

        Assert.Equal(new[] { "LevelUnlocked", "LevelUnlocked", "LevelUnlocked", "LevelCurrent", "LevelUnlocked", "LevelUnlocked", "LevelUnlocked" }, Statuses());
        Assert.Equal("Stars2", Level(4).stars.sprite.name);
        AssertScrolledTo(4);

        var map = Map();
        ClickLevel(7);
        var alert = App.Popup("Wait!");
        Assert.Equal("New levels will be added soon...", alert.body.text);
        App.Click(alert.ok);
        App.Frames(20);
        Assert.True(map != null, "the Map was left or reloaded");
    }
}

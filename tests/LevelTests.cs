using System;
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Jobs 5 (Back key), 13 (Hints), 14 (Level end), 15 (Timed levels) and 16 (Tutorials), played on
/// map 1's levels, and the rules they rest on.
/// </summary>
public class LevelTests : IDisposable {
    const string FirstLevel = "YOUR_FIRST_LEVEL_ACHIEVEMENT_ID", NoHint = "YOUR_NO_HINT_ACHIEVEMENT_ID";
    readonly int errors0;

    /// <summary>No saved progress, no bananas or hints, signed out, sound on, the normal frame step.</summary>
    public LevelTests() {
        App.Boot();
        EngineHost.FrameStep = 0.05f;
        EngineHost.Run(() => {
            PlayerPrefs.DeleteAll();
            var profile = ProfileManager.Instance;
            profile.Settings.SoundEnabled = true;
            profile.Money = 0;
            profile.AddHint(-profile.Hint, 0);
            profile.Score = 0;
            LevelManager.Instance.ContinueTimer = false;
        });
        PlayGamesPlatform.Instance.SignOut();
        PlayGamesPlatform.Instance.AchievementProgress.Clear();
        PlayGamesPlatform.Instance.ReportedScores.Clear();
        PlayGamesAccount.Current.AcceptsSignIn = true;
        PlayGamesHelper.AskForLogin = true;
        AudioSource.OneShots.Clear();
        errors0 = EngineHost.Exceptions.Count;
    }

    /// <summary>No game code threw; no timer or board back-key entry is left for other tests.</summary>
    public void Dispose() {
        EngineHost.FrameStep = 0.05f;
        EngineHost.Run(() => {
            LevelManager.Instance.StopCoroutine("TimerOperation");
            BackButtonManager.Instance.DeregisterForBackButton("Map");
        });
        Assert.Empty(EngineHost.Exceptions.Skip(errors0));
    }

    // ---- helpers

    static string Scene => SceneManager.GetActiveScene().name;

    static LetterButtonTile Tile(int x, int y) => App.Cell(x, y).GetComponent<LetterButtonTile>();
    static Color TextColor(int x, int y) => App.Cell(x, y).GetComponent<LetterTextTile>().Color;
    static string Score => App.Find<Text>("ScoreText").text;
    static int Money => ProfileManager.Instance.Money;

    static Popup GameOverPopup(string kind) {
        App.Until(() => App.Popups().Any(p => p.name.StartsWith(kind)), 400);
        return App.Popups().Last(p => p.name.StartsWith(kind));
    }

    /// <summary>Each target row of the popup: true when marked completed, false when not completed.</summary>
    static bool[] Rows(Popup popup) {
        var rows = popup.body.GetComponentsInChildren<Target>();
        Assert.All(rows, r => Assert.True(r.completed.activeSelf != r.notCompleted.activeSelf && !r.blank.activeSelf));
        return rows.Select(r => r.completed.activeSelf).ToArray();
    }

    static Button PopupButton(Popup popup, string name) => popup.popupTransform.Find(name).GetComponent<Button>();

    // ---- Job 5: Back key

    // The newest popup closes first, then the panel under it; back from the Map is the Menu.
    [Fact]
    public void BackKeyClosesTheNewestPopupThenThePanelThenGoesBackAPage() {
        App.Load("Menu");
        var menu = UnityEngine.Object.FindObjectOfType<MenuViewController>();
        App.Click("Settings");
        App.Click("SettingsPanel/SaveToCloud");
        Assert.True(App.HasPopup("Hold On!!!"));

        App.Back();
        Assert.False(App.HasPopup("Hold On!!!"));
        Assert.True(menu.settingsPanel.activeSelf);
        Assert.False(PlayGamesHelper.Authenticated);
        App.Back();
        Assert.False(menu.settingsPanel.activeSelf);

        App.Click("Play");
        App.Until(() => Scene == "Map");
        App.Frames(2);
        App.Back();
        App.Until(() => Scene == "Menu");
    }

    // On a board back asks first: the question pauses the level (the timer stops), Cancel resumes
    // it, leaving stops the timer for good and returns to the Map.
    [Fact]
    public void BackKeyOnABoardAsksBeforeLeaving() {
        App.Play(5);
        EngineHost.FrameStep = 1f;
        App.Until(() => LevelManager.Instance.Seconds < 60, 20);

        App.Back();
        Assert.True(App.HasPopup("Leave the level?"));
        Assert.True(LevelManager.Instance.GamePaused);
        App.Frames(1);
        int seconds = LevelManager.Instance.Seconds;
        App.Frames(4);
        Assert.Equal(seconds, LevelManager.Instance.Seconds);

        App.Click(App.Popup("Leave the level?").cancel);
        Assert.False(LevelManager.Instance.GamePaused);
        App.Until(() => LevelManager.Instance.Seconds < seconds, 5);

        App.Back();
        App.Click(App.Popup("Leave the level?").ok);
        App.Until(() => Scene == "Map", 50);
        Assert.False(LevelManager.Instance.InGameBoard);
        seconds = LevelManager.Instance.Seconds;
        App.Frames(5);
        Assert.Equal(seconds, LevelManager.Instance.Seconds);

        // The left level's countdown stays stopped once the next level (untimed) unpauses play.
        App.Click(UnityEngine.Object.FindObjectOfType<LevelSelectionLogic>().levelList[0].levelStatus);
        App.Click(App.Popup("Level 1").ok);
        App.Until(() => Scene == "WordFinder", 50);
        App.Frames(5);
        Assert.False(LevelManager.Instance.GameOver);
        Assert.Empty(App.Popups());
    }

    // ---- Job 13: Hints

    // WordFinder level 1: an owned hint goes first (the first letter of CAT), then 50 bananas (the
    // word is taken), then the shop is offered: Cancel resumes play, OK opens the shop.
    [Fact]
    public void HintUsesAnOwnedHintThenBananasThenOffersTheShop() {
        App.Play(1);
        var finder = UnityEngine.Object.FindObjectOfType<WordFinder>();
        EngineHost.Run(() => {
            ProfileManager.Instance.Money = 100;
            ProfileManager.Instance.AddHint(1, 0);
        });

        App.Click("Hint");
        Assert.Equal(0, ProfileManager.Instance.Hint);
        Assert.Equal(100, Money);
        Assert.Equal(finder.hintColor, TextColor(0, 0));
        Assert.Equal("0", Score);

        App.Click("Hint");
        Assert.Equal(50, Money);
        Assert.Equal("1", Score);
        Assert.NotNull(GameObject.Find("Lines").transform.Find("CAT"));

        EngineHost.Run(() => ProfileManager.Instance.Money = 49);
        App.Click("Hint");
        Assert.True(LevelManager.Instance.GamePaused);
        App.Click(App.Popup("Oops!").cancel);
        Assert.False(LevelManager.Instance.GamePaused);

        App.Click("Hint");
        App.Click(App.Popup("Oops!").ok);
        var shop = GameObject.Find("ShopPanel(Clone)");
        Assert.True(shop != null && shop.activeInHierarchy, "the shop did not open");
        Assert.Equal(49, Money);
        Assert.Equal("1", Score);
    }

    // The tray games place one solution letter, locked: FindTheAnswer the first unfinished word's
    // next letter (its tray tile is used up), CrossWord the word through the last tapped cell,
    // letter by letter until it is finished.
    [Fact]
    public void TrayGameHintsPlaceOneLockedLetter() {
        EngineHost.Run(() => ProfileManager.Instance.AddHint(5, 0));
        App.Play(4);
        App.Click("Hint");
        App.Click("Hint");
        Assert.Equal("R", Tile(0, 0).Text);
        Assert.Equal("E", Tile(1, 0).Text);
        Assert.True(Tile(0, 0).Used && Tile(1, 0).Used);
        Assert.DoesNotContain(GameObject.Find("LetterPanel").GetComponentsInChildren<LetterButtonTile>(), t => t.Text == "R" && !t.Used);

        App.Play(3);
        App.Tap(App.At((4, 4)));
        App.Click("Hint");
        Assert.Equal("S", Tile(2, 4).Text);
        Assert.True(Tile(2, 4).Used);
        App.Click("Hint");
        App.Click("Hint");
        Assert.Equal("SUN", Tile(2, 4).Text + Tile(3, 4).Text + Tile(4, 4).Text);
        Assert.Equal("1", Score);
        Assert.Equal(0, ProfileManager.Instance.Hint);
    }

    // A pro level's hint first names the word (the hidden list shows it), then marks its first
    // letter, then takes the word.
    [Fact]
    public void ProLevelHintNamesTheWordFirst() {
        EngineHost.Run(() => ProfileManager.Instance.AddHint(3, 0));
        App.Play(6);
        var maker = UnityEngine.Object.FindObjectOfType<WordMaker>();
        Assert.False(maker.wordListText.gameObject.activeSelf);

        App.Click("Hint");
        Assert.True(maker.wordListText.gameObject.activeSelf);
        Assert.Equal("PLAY", maker.wordListText.text);
        Assert.NotEqual(maker.hintColor, TextColor(0, 0));
        App.Click("Hint");
        Assert.Equal(maker.hintColor, TextColor(0, 0));
        App.Click("Hint");
        Assert.Equal("1", Score);
        Assert.DoesNotContain("EATS", maker.wordListText.text);
        Assert.Equal(0, ProfileManager.Instance.Hint);
    }

    // ---- Job 14: Level end

    static readonly (int, int)[][] Level1Words = {
        new[] { (0, 0), (0, 1), (0, 2) }, // CAT
        new[] { (0, 0), (1, 0), (2, 0) }, // COW
        new[] { (1, 0), (1, 1), (1, 2) }, // OWL
        new[] { (3, 0), (3, 1), (3, 2) }, // HEN
        new[] { (0, 3), (1, 3), (2, 3) }, // PIG
    };

    // All words found without hints: 3 stars, both targets marked, progress and the score gain
    // saved; not signed in, the claim prompt signs in and unlocks the achievements once; Next opens
    // level 2's targets.
    [Fact]
    public void FinishingWithoutHintsGivesThreeStarsAndSaves() {
        EngineHost.Run(() => ProfileManager.Instance.Score = 10);
        App.Play(1);
        foreach (var cell in Level1Words.SelectMany(w => w)) {
            App.Tap(App.At(cell));
        }

        var popup = GameOverPopup("AllStarGameOverPopup");
        Assert.Equal(new[] { true, true }, Rows(popup));
        Assert.Equal("GameOverHappy", AudioSource.OneShots.Last(c => c.name.StartsWith("GameOver")).name);
        Assert.Equal(3, GameData.GetStarsCount(1, 1));
        Assert.Equal(5, GameData.GetScore(1, 1));
        Assert.True(GameData.GetIsFinished(1, 1));
        App.Until(() => ProfileManager.Instance.Score != 10, 20);
        Assert.Equal(15, ProfileManager.Instance.Score);

        App.Click(App.Popup("Awesome !!!").ok);
        var unlocked = PlayGamesPlatform.Instance.AchievementProgress;
        App.Until(() => unlocked.Count == 2, 20);
        Assert.Equal(100.0, unlocked[FirstLevel]);
        Assert.Equal(100.0, unlocked[NoHint]);
        Assert.False(PlayGamesHelper.AskForLogin);

        App.Click(PopupButton(popup, "Next"));
        App.Until(() => Scene == "WordMaker" && App.HasPopup("Level 2"), 100);
    }

    // More hints than allowed: 2 stars, the hint target not met; the best stars stay and only the
    // gain over the stored score is added; signed in, the achievements (not the no-hint one) and
    // the leaderboard get it without asking; Retry gives the same level's targets again.
    [Fact]
    public void TooManyHintsGiveTwoStarsAndOnlyTheScoreGainCounts() {
        EngineHost.Run(() => {
            GameData.Save(1, 1, 3, 3);
            ProfileManager.Instance.Score = 10;
        });
        App.Play(1);
        EngineHost.Run(() => PlayGamesHelper.AuthenticateUser());
        App.Until(() => PlayGamesHelper.Authenticated, 20);
        EngineHost.Run(() => ProfileManager.Instance.Money = 500);
        // Two hints a word: its first letter, then the word.
        for (int i = 0; i < 10; i++) {
            App.Click("Hint");
        }

        var popup = GameOverPopup("NormalGameOverPopup");
        Assert.Equal(0, Money);
        Assert.Equal(new[] { true, false }, Rows(popup));
        Assert.Equal(3, GameData.GetStarsCount(1, 1));
        Assert.Equal(5, GameData.GetScore(1, 1));
        App.Until(() => ProfileManager.Instance.Score != 10, 20);
        Assert.Equal(12, ProfileManager.Instance.Score);
        App.Until(() => PlayGamesPlatform.Instance.ReportedScores.Count > 0, 20);
        Assert.Equal(12L, PlayGamesPlatform.Instance.ReportedScores.Last().Value);
        Assert.Equal(new[] { FirstLevel }, PlayGamesPlatform.Instance.AchievementProgress.Keys.ToArray());
        Assert.False(App.HasPopup("Awesome !!!"));

        // Back pressed as the level reloads no longer runs the closed popup's Back.
        var grid = GameObject.Find("Grid");
        Input.SetKey(KeyCode.Escape, true);
        App.Click(PopupButton(popup, "Retry"));
        Input.SetKey(KeyCode.Escape, false);
        App.Until(() => grid == null && App.HasPopup("Level 1"), 100);
        App.Frames(5);
        Assert.Equal("WordFinder", Scene);
    }

    // Back from level 6's end asks to share: OK shares by the intent and goes to the Map.
    [Fact]
    public void BackFromLevelSixAsksToShare() {
        App.Play(6);
        App.Swipe((0, 0), (0, 1), (0, 2), (0, 3)); // PLAY
        App.Swipe((1, 0), (1, 1), (1, 2), (1, 3)); // EATS
        App.Swipe((2, 0), (2, 1), (2, 2), (2, 3)); // NOTE
        App.Swipe((3, 0), (3, 1), (3, 2), (3, 3)); // SHOP
        App.Swipe((3, 1), (3, 2), (3, 3), (2, 3)); // HOPE
        var popup = GameOverPopup("AllStarGameOverPopup");
        int shared = AndroidDevice.StartedActivities.Count;

        App.Click(PopupButton(popup, "Back"));
        App.Click(App.Popup("Share The App?").ok);
        Assert.Equal(shared + 1, AndroidDevice.StartedActivities.Count);
        App.Until(() => Scene == "Map", 100);
    }

    // ---- Job 15: Timed levels

    // Level 5 (60 s): the bar fills green, turns yellow then red with the two alerts, stands still
    // while the targets are reviewed, and time-out ends the level with 0 stars; Back then asks for
    // a rating once.
    [Fact]
    public void TimedLevelCountsDownAndTimeOutGivesNoStars() {
        App.Play(5);
        EngineHost.FrameStep = 1f;
        var slider = App.Find<Slider>("ProgressLoader(Clone)");
        var fill = slider.fillRect.GetComponent<Image>();
        App.Until(() => slider.value > 0, 5);
        Assert.Equal(Utility.ColorFromInt(140, 198, 63), fill.color);

        App.Click("Score");
        Assert.True(LevelManager.Instance.GamePaused);
        App.Frames(1);
        int seconds = LevelManager.Instance.Seconds;
        float value = slider.value;
        App.Frames(5);
        Assert.Equal(seconds, LevelManager.Instance.Seconds);
        Assert.Equal(value, slider.value);
        App.Click(App.Popup("Level 5").ok);
        App.Until(() => LevelManager.Instance.Seconds < seconds, 5);

        App.Until(() => fill.color == Utility.ColorFromInt(255, 182, 0), 60);
        Assert.InRange(slider.value, 0.6f, 0.8f);
        Assert.Equal("TimerAlert1", AudioSource.OneShots.Last().name);
        App.Until(() => fill.color == Utility.ColorFromInt(204, 43, 0), 60);
        Assert.InRange(slider.value, 0.8f, 1f);
        Assert.Equal("TimerAlert2", AudioSource.OneShots.Last().name);

        var popup = GameOverPopup("SadGameOverPopup");
        Assert.Equal(0, LevelManager.Instance.Seconds);
        Assert.Equal(1f, slider.value);
        Assert.Equal(new[] { false, false, false }, Rows(popup));
        Assert.Equal("GameOverSad", AudioSource.OneShots.Last().name);
        Assert.Equal(0, GameData.GetStarsCount(1, 5));
        Assert.False(GameData.GetIsFinished(1, 5));

        EngineHost.FrameStep = 0.05f;
        App.Click(PopupButton(popup, "Back"));
        App.Click(App.Popup("Enjoying the game?").ok);
        Assert.Equal("https://play.google.com/store/apps/details?id=" + Application.identifier, Application.OpenedUrls.Last());
        Assert.True(PlayerPrefsX.GetBool("Rated"));
        App.Until(() => Scene == "Map", 100);
    }

    // ---- Job 16: Tutorials

    /// <summary>Clicks Next until the tutorial ends; returns each step's text and pointer position.</summary>
    static List<(string text, Vector3 pointer)> StepThrough(Tutorial tutorial) {
        var steps = new List<(string, Vector3)>();
        while (tutorial != null) {
            Assert.True(steps.Count < 10, "the tutorial never ends");
            steps.Add((tutorial.text.text, tutorial.pointer.position));
            App.Click(tutorial.next);
        }
        return steps;
    }

    static Tutorial ShownTutorial() {
        App.Until(() => UnityEngine.Object.FindObjectOfType<Tutorial>() != null, 10);
        return UnityEngine.Object.FindObjectOfType<Tutorial>();
    }

    // Level 1: four steps, each with its own text and pointer (the first beside the Hint button),
    // then it ends and the review button shows; the review shows it again; Skip ends it.
    [Fact]
    public void TutorialStepsThroughItsPointersAndCanBeReviewed() {
        App.Play(1, false);
        var review = UnityEngine.Object.FindObjectOfType<WordFinder>().reviewTutorial;
        var tutorial = ShownTutorial();
        var hint = App.Find<RectTransform>("Hint");
        Assert.Equal("When you get stuck, tap here for hints.", tutorial.text.text);
        Assert.Equal(hint.position.y, tutorial.pointer.position.y);
        Assert.True(tutorial.pointer.position.x > hint.position.x);
        Assert.False(review.activeSelf);

        var steps = StepThrough(tutorial);
        Assert.Equal(4, steps.Count);
        Assert.Equal(4, steps.Select(s => s.text).Distinct().Count());
        Assert.Equal(4, steps.Select(s => s.pointer).Distinct().Count());
        Assert.True(review.activeSelf);

        App.Click(review.GetComponent<Button>());
        tutorial = ShownTutorial();
        Assert.False(review.activeSelf);
        Assert.Equal(steps[0].text, tutorial.text.text);
        App.Click(tutorial.skip);
        Assert.True(tutorial == null, "Skip left the tutorial");
        Assert.True(review.activeSelf);
    }

    // The other tutorial levels: WordMaker (2) two steps, CrossWord (3) three, FindTheAnswer (4)
    // one, the timed WordFinder (5) one, pointing at the timer bar.
    [Fact]
    public void EachGamesTutorialLevelHasItsSteps() {
        foreach (var (level, count) in new[] { (2, 2), (3, 3), (4, 1), (5, 1) }) {
            App.Play(level, false);
            var tutorial = ShownTutorial();
            if (level == 5) {
                var bar = App.Find<RectTransform>("ProgressLoader(Clone)");
                Assert.Equal(bar.position.x, tutorial.pointer.position.x);
                Assert.True(tutorial.pointer.position.y < bar.position.y);
            }
            var steps = StepThrough(tutorial);
            Assert.Equal(count, steps.Count);
            Assert.Equal(count, steps.Select(s => s.text).Distinct().Count());
            Assert.Equal(count, steps.Select(s => s.pointer).Distinct().Count());
            Assert.True(App.Find<Button>("ReviewTutorial").gameObject.activeSelf, "level " + level);
        }
    }
}

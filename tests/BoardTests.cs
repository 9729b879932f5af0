using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Jobs 9-12: the four game boards, played through their scenes: tray letters, taps and swipes
/// over the grid's cells.
/// </summary>
public class BoardTests {
    /// <summary>Sound on: the games' sounds are part of what they show.</summary>
    public BoardTests() {
        App.Boot();
        EngineHost.Run(() => ProfileManager.Instance.Settings.SoundEnabled = true);
    }

    static string Score {
        get { return App.Find<Text>("ScoreText").text; }
    }

    static LetterButtonTile Tray(string letter) {
        return GameObject.Find("LetterPanel").GetComponentsInChildren<LetterButtonTile>().FirstOrDefault(t => t.Text == letter && !t.Used);
    }

    /// <summary>Picks each tray letter and taps its cell.</summary>
    static void Place(string letters, params (int x, int y)[] cells) {
        for (int i = 0; i < letters.Length; i++) {
            App.Click(Tray(letters[i].ToString()).GetComponent<Button>());
            App.Tap(App.At(cells[i]));
        }
    }

    static LetterButtonTile Tile(int x, int y) {
        return App.Cell(x, y).GetComponent<LetterButtonTile>();
    }

    static (int, int)[] Row(int x, int y0, int y1) {
        return Enumerable.Range(y0, y1 - y0 + 1).Select(y => (x, y)).ToArray();
    }

    static (int, int)[] Column(int y, int x0, int x1) {
        return Enumerable.Range(x0, x1 - x0 + 1).Select(x => (x, y)).ToArray();
    }

    /// <summary>The score text's star images have swapped, as at the first word.</summary>
    static bool Starred() {
        var images = App.Find<Text>("ScoreText").GetComponentsInChildren<Image>();
        return !images[0].enabled && images[1].enabled;
    }

    // ---- Job 9: FindTheAnswer (level 4: RED down column 0, BLUE on row 0, YELLOW on row 4)

    [Fact]
    public void FindTheAnswer_RightAnswersCountUntilTheLevelEnds() {
        App.Play(4);
        Assert.Equal("Name the three primary colors", App.Find<Text>("Clue").text);

        Place("RED", Column(0, 0, 2));
        Assert.Equal("1", Score);
        Assert.True(Starred());
        Assert.All(Column(0, 0, 2), c => Assert.True(Tile(c.Item1, c.Item2).Used));
        Assert.False(LevelManager.Instance.GameOver);

        Place("BLUE", Row(0, 2, 5));
        Place("YELLOW", Row(4, 0, 5));
        Assert.Equal("3", Score);
        Assert.True(LevelManager.Instance.GameOver);
    }

    [Fact]
    public void FindTheAnswer_BlankTileClearsCellsAndGivesLettersBack() {
        App.Play(4);
        Place("RE", Column(0, 0, 1));
        Assert.Null(Tray("R"));

        // The blank stays selected: one pick clears several cells.
        App.Click(Tray(" ").GetComponent<Button>());
        App.Tap(App.At((0, 0)));
        App.Tap(App.At((1, 0)));
        Assert.Equal(" ", Tile(0, 0).Text);
        Assert.Equal(" ", Tile(1, 0).Text);
        Assert.NotNull(Tray("R"));

        Place("RED", Column(0, 0, 2));
        Assert.Equal("1", Score);
    }

    // Reset again: the whole tray comes back, each letter counted once (a hinted R uses up its tile).
    [Fact]
    public void FindTheAnswer_ResetGivesTheTrayBack() {
        App.Play(4);
        Place("YELLOW", Row(4, 0, 5));
        EngineHost.Run(() => {
            Object.FindObjectOfType<FindTheAnswer>().Reset();
            ProfileManager.Instance.AddHint(1, 0);
        });
        App.Click("Hint");
        Assert.Equal("R", Tile(0, 0).Text);
        Assert.Null(Tray("R"));
        Place("YELLOW", Row(4, 0, 5));
        Assert.Equal("1", Score);
    }

    class Listener : MonoBehaviour, ILetterTileButtonListener<LetterButtonTile> {
        public LetterButtonTile clicked;
        public void OnClick(LetterButtonTile tile) { clicked = tile; }
    }

    [Fact]
    public void FindTheAnswer_TrayClickReachesEveryListener() {
        App.Play(4);
        Listener other = null;
        EngineHost.Run(() => other = new GameObject("Listener").AddComponent<Listener>());
        Place("R", (0, 0));
        Assert.Equal("R", Tile(0, 0).Text);
        Assert.Equal("R", other.clicked?.Text);
    }

    // ---- Job 10: CrossWord (level 3: CAT, COW, TEN, WINGS, SUN)

    [Fact]
    public void CrossWord_PlacedLettersFinishWordsThatLockAndCount() {
        App.Play(3);
        var clues = App.Find<Text>("Clues");
        App.Tap(App.At((4, 4)));
        Assert.Contains("It shines in the day sky", clues.text);
        Assert.DoesNotContain("bird", clues.text);

        Place("CA", Row(0, 0, 1));
        Assert.Equal("0", Score);
        Assert.False(Tile(0, 0).Used);
        Place("T", (0, 2));
        Assert.Equal("1", Score);
        Assert.True(Starred());
        Assert.All(Row(0, 0, 2), c => Assert.True(Tile(c.Item1, c.Item2).Used));
        // A locked cell takes no letter, but still shows its clues (across and down).
        Place("X", (0, 2));
        Assert.Equal("T", Tile(0, 2).Text);
        Assert.Contains("Pet that purrs", clues.text);
        Assert.Contains("Number after nine", clues.text);

        // COW shares the locked C.
        Place("OW", Column(0, 1, 2));
        Assert.Equal("2", Score);
    }

    [Fact]
    public void CrossWord_UndoClearsOnlyUnfinishedLetters() {
        App.Play(3);
        Place("CAT", Row(0, 0, 2));
        Place("EX", Column(2, 1, 2));
        Assert.Equal("X", Tile(2, 2).Text);

        App.Click("Undo");
        Assert.Equal(string.Empty, Tile(1, 2).Text);
        Assert.Equal(string.Empty, Tile(2, 2).Text);
        Assert.Equal("CAT", string.Concat(Row(0, 0, 2).Select(c => Tile(c.Item1, c.Item2).Text)));
        Assert.Equal("1", Score);
    }

    // A reset after play: finished words get their clues again, and the picked letter is dropped.
    [Fact]
    public void CrossWord_ResetAfterPlayStartsAfresh() {
        App.Play(3);
        Place("CAT", Row(0, 0, 2));
        App.Click(Tray("S").GetComponent<Button>());
        EngineHost.Run(() => UnityEngine.Object.FindObjectOfType<CrossWord>().Reset());
        App.Tap(App.At((0, 1)));
        Assert.Equal(string.Empty, Tile(0, 1).Text);
        Assert.Contains("Pet that purrs", App.Find<Text>("Clues").text);
    }

    // ---- Job 11: WordFinder (level 1: CAT, COW, OWL, HEN, PIG in a 4x4 grid)

    static bool Line(string word) {
        return GameObject.Find("Lines").transform.Find(word) != null;
    }

    [Fact]
    public void WordFinder_TapsAndDragFindWords() {
        App.Play(1);
        var list = App.Find<Text>("ValidWords");
        foreach (var cell in Row(0, 0, 2)) {
            App.Tap(App.At(cell));
        }
        Assert.Equal("1", Score);
        Assert.True(Starred());
        Assert.Contains("<color=#875A00AA>CAT</color>", list.text);
        Assert.True(Line("CAT"));

        App.Swipe((3, 0), (3, 1), (3, 2));
        Assert.Equal("2", Score);
        Assert.Contains("<color=#875A00AA>HEN</color>", list.text);
        Assert.True(Line("HEN"));
        Assert.True(Line("CAT"));
    }

    [Fact]
    public void WordFinder_WrongOrCrookedLinesClear() {
        App.Play(1);
        AudioSource.OneShots.Clear();
        App.Swipe((2, 0), (2, 1), (2, 2));
        Assert.Equal("WrongAction", AudioSource.OneShots.Last().name);
        App.Swipe((0, 0), (1, 2));
        Assert.Equal("0", Score);
        Assert.False(Line("WEB"));
        Assert.Equal(0, GameObject.Find("Lines").transform.Find("TempLine").GetComponent<UILineRenderer>().numPositions);
        // A drag that took no word leaves the grid ready: the same cells still make a word.
        App.Swipe((1, 0), (1, 1), (1, 2));
        Assert.Equal("1", Score);
    }

    [Fact]
    public void WordFinder_DiagonalWordByDrag() {
        App.Play(5);
        try {
            App.Swipe((1, 0), (2, 1), (3, 2));
            Assert.Equal("1", Score);
            Assert.True(Line("RED"));
        } finally {
            EngineHost.Run(() => LevelManager.Instance.StopCoroutine("TimerOperation"));
        }
    }

    // ---- Job 12: WordMaker (level 2: STAR, SEAT, NEWS, DOGS; grid STAR/EATE/NEWS/DOGS)

    static WordMaker Maker {
        get { return Object.FindObjectOfType<WordMaker>(); }
    }

    [Fact]
    public void WordMaker_SwipesMakeLevelWords() {
        App.Play(2);
        Assert.True(Maker.wordListText.gameObject.activeSelf);
        App.Swipe(Row(0, 0, 3));
        Assert.Equal("1", Score);
        Assert.True(Starred());
        Assert.Contains("<color=#875A00AA>STAR</color>", Maker.wordListText.text);

        // A swipe may turn: S down to E, then right along A and T.
        App.Swipe((0, 0), (1, 0), (1, 1), (1, 2));
        Assert.Equal("2", Score);
        Assert.Contains("<color=#875A00AA>SEAT</color>", Maker.wordListText.text);
    }

    static bool Shown(string text) {
        return GameObject.Find("Grid").GetComponentsInChildren<Text>().Any(t => t.text == text);
    }

    [Fact]
    public void WordMaker_ExtraWordsPayOnceAndNonWordsSoundWrong() {
        App.Boot();
        PlayerPrefs.DeleteKey("ExtraWord_level_1_2");
        App.Play(2);
        int money = ProfileManager.Instance.Money;

        App.Swipe(Row(3, 0, 2));
        App.Until(() => ProfileManager.Instance.Money == money + 2);
        Assert.Contains("DOG", PlayerPrefsX.GetStringArray("ExtraWord_level_1_2"));
        Assert.Equal("0", Score);

        App.Swipe(Row(3, 0, 2));
        App.Until(() => Shown("+0"));
        Assert.Equal(money + 2, ProfileManager.Instance.Money);

        AudioSource.OneShots.Clear();
        App.Swipe(Row(3, 1, 3));
        App.Until(() => AudioSource.OneShots.Count > 0 && AudioSource.OneShots.Last().name == "WrongAction");
        Assert.Equal(money + 2, ProfileManager.Instance.Money);
    }

    [Fact]
    public void WordMaker_ProLevelHidesWordList() {
        // The only pro level is WordMaker's level 6 (WordFinder hides its list by the same rule).
        App.Play(6);
        Assert.False(Maker.wordListText.gameObject.activeSelf);
        App.Swipe(Row(0, 0, 3));
        Assert.Equal("1", Score);
        Assert.False(Maker.wordListText.gameObject.activeSelf);
    }
}

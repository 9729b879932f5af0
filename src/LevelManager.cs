/*
 * Drives one level of a word puzzle game: it reads a level's JSON from Resources, serves its
 * fields through properties, shows the target popup, and judges the result when all words are
 * found or time runs out. LoadLevel resets counters and cached data, parses the puzzle and opens
 * the target popup, whose OK button records the map and level indices, loads the game scene and
 * starts the TimerOperation countdown. The game scene reports progress through UpdateScore and
 * HintUsed; CheckForGameOver then awards up to three stars, saves them with the best score and
 * shows a result popup whose buttons retry, advance or return to the map. The shared gamePaused
 * flag is set by popups, the shop panel and hint purchases, and both the timer and the idle hint
 * animation hold while it is set. Extra words outside the puzzle's list are looked up in an SQLite
 * dictionary on a background thread, one at a time, with the result passed back through
 * extraWordStatus.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using MaterialUI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using SimpleJSON;

public class LevelManager : Singleton<LevelManager> {
    /// <summary>
    /// Parsed level JSON; every puzzle-backed property reads from it, so LoadLevel must set it
    /// before any of them is used.
    /// </summary>
    private JSONNode puzzle;
    /// <summary>
    /// Only extraWords starts as an empty list; the other three stay null until their property
    /// getter builds them from puzzle, and LoadLevel sets them back to null so the next level's
    /// puzzle is read afresh.
    /// </summary>
    private List<string> targets, clues, words, extraWords = new List<string>();
    private List<char[]> grid;
    private Dictionary<string, Vector2i> cluePositions;
    /// <summary>
    /// Opened in Start on the bundled word list database; CheckingExtraWord queries it from a
    /// background thread.
    /// </summary>
    private Database dbConnection;
    /// <summary>
    /// gameOver and gamePaused start true; RefreshLevelData clears gameOver and timeOver for each
    /// level, and gamePaused is cleared among other places when a target popup is accepted.
    /// timeOver is set only by TimerOperation when the countdown reaches zero.
    /// </summary>
    private bool timeOver, gameOver = true, inGameBoard, gamePaused = true, continueTimer;
    /// <summary>
    /// wordDoneCount holds the total words found as passed to UpdateScore, not an increment;
    /// tempScoreToAdd carries the score gain from CheckForGameOver to UpdateScoreRealTime.
    /// </summary>
    private int wordDoneCount = 0, starCount = 0, hintsUsed = 0, tempScoreToAdd = 0, currentMapIndex, currentLevelIndex;
    /*
     * -2: Running (checking word, don't worry as this word is reset to default, 
     * 1: word exist in dictionary and not in target and not in extra words, the new word will be added in the list, 
     * 0: word exist in dictionary but it's a target already, or not at all
     * -1: word already exist in the extra words list
     */
    private int extraWordStatus = -2;
    // Set while a word is looked up; the next lookup waits for it, as they share extraWordStatus.
    private bool extraWordChecking;
    /// <summary>
    /// Handle to the running idle-hint countdown, kept so a restart can stop the previous one
    /// first.
    /// </summary>
    private Coroutine hintCountdown;
    /// <summary>
    /// shopPanel and timerObj are created on first use and then reused; tutorialGameObject is kept
    /// so the timer bar can be placed beneath the tutorial.
    /// </summary>
    private GameObject shopPanel, shopPanelPrefab, targetPrefab, friendProgressPrefab, timerObj, tutorialGameObject;

    // Use this for initialization
    void Start () {
        // LOAD PREFABS
        shopPanelPrefab = Resources.Load("Prefabs/Common/ShopPanel") as GameObject;
        targetPrefab = Resources.Load("Prefabs/Common/Target") as GameObject;
        friendProgressPrefab = Resources.Load("Prefabs/Common/FriendProgress") as GameObject;

        // Opened once for the life of the manager; every extra-word lookup uses this connection.
        dbConnection = new Database("words_alpha.sqlite");
    }

    #region PROPERTIES
    /*
     * -2: Running (checking word, don't worry as this word is reset to default,
     * 1: word exist in dictionary and not in target and not in extra words, the new word will be added in the list,
     * 0: word exist in dictionary but it's a target already, or not at all
     * -1: word already exist in the extra words list
     */
    public int ExtraWordStatus { get { return extraWordStatus; } set { extraWordStatus = value; } }
    /// <summary>
    /// Set only in the target popup's OK handler in ShowTargets, so it names the level whose
    /// targets were last accepted, not the one last loaded.
    /// </summary>
    public int CurrentLevel { get { return currentLevelIndex; } }
    public int CurrentMapIndex {  get { return currentMapIndex; } }
    /// <summary>
    /// True once the player has accepted a target popup, and false again after GoToMap(true).
    /// </summary>
    public bool InGameBoard { get { return inGameBoard; } }
    public bool GamePaused { get { return gamePaused; } set { gamePaused = value; } }
    /// <summary>
    /// When true, TimerOperation keeps counting even while gamePaused is set.
    /// </summary>
    public bool ContinueTimer { get { return continueTimer; } set { continueTimer = value; } }
    public bool GameOver { get { return gameOver; } }
    public string GameName {
        get { return puzzle["gameName"].Value; }
    }
    public string ThemeName {
        // Falls back to an empty string when the puzzle has no themeName, which lets ShowTargets
        // leave out the bracketed theme.
        get { return puzzle["themeName"] != null ? puzzle["themeName"].Value : string.Empty; }
    }
    /// <summary>
    /// Built once per level and returned as a copy, so callers cannot change the cached list. The
    /// order is fixed: index 0 is the word goal, 1 the hint goal and 2, only when seconds is above
    /// zero, the time goal; CheckForGameOver relies on these positions. Example: wordsToFind 6,
    /// hintsAllowed 0, seconds 0 gives two rows, the second reading "Don't Use Any Hint".
    /// </summary>
    public List<string> Targets {
        private set { targets = value; }
        get {
            if (targets == null) {
                targets = new List<string>();
                targets.Add("Find " + puzzle["targets"]["wordsToFind"].Value + " Words");
                int h = int.Parse(puzzle["targets"]["hintsAllowed"]);
                targets.Add(h > 0 ? "Use Maximum " + h + " Hints" : "Don't Use Any Hint");
                int s = int.Parse(puzzle["targets"]["seconds"]);
                if(s > 0) {
                    targets.Add("Time: " + s + " Seconds");
                }
            }
            return new List<string>(targets);
        }
    }
    /// <summary>
    /// Each child value of the clues array in puzzle order, cached per level and returned as a
    /// copy.
    /// </summary>
    public List<string> Clues {
        private set { clues = value; }
        get {
            if (clues == null) {
                clues = new List<string>();
                foreach (JSONNode clue in puzzle["clues"].Children) {
                    clues.Add(clue.Value);
                }
            }
            return new List<string>(clues);
        }
    }
    /// <summary>
    /// Parsed from the JSON on every read rather than cached.
    /// </summary>
    public int HintsAllowed {
        get { return int.Parse(puzzle["targets"]["hintsAllowed"]); }
    }
    /// <summary>
    /// Backed directly by the puzzle JSON: TimerOperation decrements it every counted second, so
    /// after a countdown it reads zero until LoadLevel parses the level again.
    /// </summary>
    public int Seconds {
        set { puzzle["targets"]["seconds"].AsInt = value; }
        get { return puzzle["targets"]["seconds"].AsInt; }
    }
    public int WordsToFind {
        get { return int.Parse(puzzle["targets"]["wordsToFind"]); }
    }
    /// <summary>
    /// An absent proLevel means false; a present value must be text Convert.ToBoolean accepts, such
    /// as true or false in any letter case, or it throws.
    /// </summary>
    public bool ProLevel {
        get { return puzzle["proLevel"] != null ? Convert.ToBoolean(puzzle["proLevel"].Value) : false; }
    }
    /// <summary>
    /// Each grid row string becomes an upper-cased char array; the outer list is copied on return
    /// but the arrays themselves are shared with the cache, so changing a returned row changes it
    /// for later callers.
    /// </summary>
    public List<char[]> Grid {
        private set { grid = value; }
        get {
            if (grid == null) {
                grid = new List<char[]>();
                foreach (JSONNode row in puzzle["grid"].Children) {
                    grid.Add(row.Value.ToUpper().ToCharArray());
                }
            }
            return new List<char[]>(grid);
        }
    }
    /// <summary>
    /// Each key under cluePositions maps to its x and y values; a copy of the dictionary is
    /// returned.
    /// </summary>
    public Dictionary<string, Vector2i> CluePositions {
        private set { cluePositions = value; }
        get {
            if (cluePositions == null) {
                cluePositions = new Dictionary<string, Vector2i>();
                foreach (JSONNode key in puzzle["cluePositions"].Keys) {
                    cluePositions.Add(key.Value, new Vector2i(puzzle["cluePositions"][key.Value]["x"].AsInt, puzzle["cluePositions"][key.Value]["y"].AsInt));
                }
            }
            return new Dictionary<string, Vector2i>(cluePositions);
        }
    }
    /// <summary>
    /// Upper-cased so the words match the Grid letters. CheckingExtraWord reads the words field
    /// rather than this getter, so it sees the list this getter last built.
    /// </summary>
    public List<string> Words {
        private set { words = value; }
        get {
            if (words == null) {
                words = new List<string>();
                foreach (string word in puzzle["words"].Children) {
                    words.Add(word.ToUpper());
                }
            }
            return new List<string>(words);
        }
    }
    /// <summary>
    /// The setter replaces the list outright and the getter returns a copy; ShowTargets clears it
    /// and CheckExtraWord refills it from PlayerPrefs.
    /// </summary>
    public List<string> ExtraWords {
        set { extraWords = value; }
        get {
            return new List<string>(extraWords);
        }
    }
    public Vector2i Dimension {
        get {
            return new Vector2i {
                x = int.Parse(puzzle["dimension"]["x"]),
                y = int.Parse(puzzle["dimension"]["y"])
            };
        }
    }
    /// <summary>
    /// Unlike ProLevel, rateTheGame and shareTheGame have no fallback for an absent key.
    /// </summary>
    public bool RateTheGame {
        get { return Convert.ToBoolean(puzzle["rateTheGame"].Value); }
    }
    public bool ShareTheGame {
        get { return Convert.ToBoolean(puzzle["shareTheGame"].Value); }
    }
    #endregion

    /// <summary>
    /// Shown when a level file is missing or the level is past Constants.maxPlayableLevel; OK
    /// returns to the map unless that scene is already active.
    /// </summary>
    private void ShowNewLevelAddingAlert() {
        Popup p = Popup.Alert(GameObject.Find("Canvas"), "Wait!", "New levels will be added soon...", delegate {
            if(SceneManager.GetActiveScene().name != "Map") {
                GoToMap(true);
            }
        });
        p.SetPopupHeight(50);
    }

    #region LEVEL LOAD, UPDATE, TIMER, GAMEOVER
    /** Call from Map to load an new level */
    public void LoadLevel(int mapIndex, int levelIndex) {
        // Counters and game-over flags are cleared first, even when no level file turns out to
        // exist.
        RefreshLevelData();
        SoundManager.Instance.PlayButtonClickSound();
        Utility.SendAnalytics("Level_" + mapIndex, levelIndex.ToString());
        // Clearing the caches makes the lazy getters rebuild from the puzzle parsed below.
        Targets = null; Clues = null; Words = null; Grid = null; CluePositions = null;
        // Example: map 2, level 3 loads Resources/Puzzles/map_2/level_2_3.
        TextAsset ta = Resources.Load("Puzzles/map_" + mapIndex + "/level_" + mapIndex + "_" + levelIndex) as TextAsset;
        if(ta == null) {
            ShowNewLevelAddingAlert();
            return;
        }
        puzzle = JSON.Parse(ta.text);
        // The puzzle's gameName must be listed in Constants.game, since it is also the scene name
        // loaded for play.
        if (Array.IndexOf(Constants.game, GameName) > -1) {
            // Outside the Map scene (retry or next from a game board) the game scene is loaded
            // first and the targets shown with goToBoard false; from the Map the popup is shown at
            // once and its OK button loads the scene.
            if (SceneManager.GetActiveScene().name != "Map") {
                if(levelIndex <= Constants.maxPlayableLevel) {
                    // Paused so nothing counts until the target popup is accepted.
                    gamePaused = true;
                    LoaderManager.Instance.LoadSceneWithCallback(GameName, delegate {
                        ShowTargets(mapIndex, levelIndex, false);
                    });
                } else {
                    ShowNewLevelAddingAlert();
                }
            } else {
                if (levelIndex <= Constants.maxPlayableLevel) {
                    ShowTargets(mapIndex, levelIndex, true);
                } else {
                    ShowNewLevelAddingAlert();
                }
            }
        } else {
            SELVILINDebug.LogError("Game Name Not Found.");
        }
    }
    /** Called from Game each time a new word is found */
    public void UpdateScore(int wordDoneCount) {
        // Stores the running total, then tests whether it now reaches WordsToFind.
        this.wordDoneCount = wordDoneCount;
        CheckForGameOver();
    }
    /** Called from Game when hint is used */
    public void HintUsed() {
        // Compared against HintsAllowed at game over, and watched by the idle hint countdown.
        hintsUsed++;
    }

    /** This is called to check if game is over:
     * onWordFound => On every word found
     * onTimeOver => After timer is over (if timer option is enabled)
     */
    private void CheckForGameOver() {
        // Reset on every call so a call that does not end the level leaves no score gain behind.
        tempScoreToAdd = 0;
        // Every target row starts unmet; rows are keyed by their display text and marked met
        // below.
        Dictionary<string, bool> targetDisplay = new Dictionary<string, bool>();
        foreach (string target in Targets) {
            targetDisplay.Add(target, false);
        }
        // The level ends only when the found count equals WordsToFind exactly or the timer has
        // expired.
        if (wordDoneCount == WordsToFind || timeOver) {
            gameOver = true;
            if (wordDoneCount == WordsToFind) {
                // Stopping by name works because the timer is started with
                // StartCoroutine("TimerOperation").
                StopCoroutine("TimerOperation");
                starCount++;
                targetDisplay[Targets[0]] = true;
            }
            // The hint star also requires all words found, so running out of time never earns it
            // even with no hints used.
            if (hintsUsed <= HintsAllowed && wordDoneCount == WordsToFind) {
                starCount++;
                targetDisplay[Targets[1]] = true;
            }
            // Inside this block, timeOver false means the word goal ended the level. The star is
            // given even for levels without a timer; those have no third row to mark. Example: all
            // words found with 1 hint of 2 allowed and no timer gives 3 stars and the all-star
            // popup.
            if (timeOver == false) {
                starCount++;
                if (Targets.ElementAtOrDefault(2) != null) {
                    targetDisplay[Targets[2]] = true;
                }
            }

            // Only the gain over the stored best is added to the profile. Example: best 5, found 8
            // gives tempScoreToAdd 3 and saves 8; found 4 gives 0 and keeps 5.
            if (wordDoneCount > GameData.GetScore(currentMapIndex, currentLevelIndex)) {
                tempScoreToAdd = wordDoneCount - GameData.GetScore(currentMapIndex, currentLevelIndex);
            }

            // Stars are saved as earned in this play, while the score saved is the better of this
            // play and the stored one.
            LevelUnlockButton(starCount, tempScoreToAdd + GameData.GetScore(currentMapIndex, currentLevelIndex));
            Popup popup;

            // Zero stars means time ran out before all words were found; that popup offers no
            // next-level button.
            if (starCount == 0) {
                popup = Popup.SadGameOver(GameObject.Find("Canvas"), 
                    string.Empty,
                    GameOverPopupBackButton,
                    GameOverPopupRetryButton,
                    null);
                SoundManager.Instance.PlayGameOverSadSound();
            } else if (starCount == 3) {
                popup = Popup.AllStarGameOver(GameObject.Find("Canvas"),
                    string.Empty,
                    GameOverPopupBackButton,
                    GameOverPopupRetryButton,
                    GameOverPopupNextGameButton);
                SoundManager.Instance.PlayGameOverHappySound();
            } else {
                popup = Popup.NormalGameOver(GameObject.Find("Canvas"),
                    string.Empty,
                    GameOverPopupBackButton,
                    GameOverPopupRetryButton,
                    GameOverPopupNextGameButton);
                SoundManager.Instance.PlayGameOverHappySound();
            }

            // One Target row per goal, ticked or unticked according to targetDisplay.
            foreach (KeyValuePair<string, bool> entry in targetDisplay) {
                GameObject go = Instantiate(targetPrefab);
                Target.Status status = entry.Value ? Target.Status.Completed : Target.Status.NotCompleted;
                go.GetComponent<Target>().SetTarget(status, entry.Key);
                popup.AddGameObject(Popup.Element.Body, go);
            }
            // 75 units per target row, so three targets give 225.
            popup.SetPopupHeight(Targets.Count * 75);
            // The profile score is added 0.1 s later by UpdateScoreRealTime, which reads
            // tempScoreToAdd as set above.
            StartCoroutine(UpdateScoreRealTime());
            CheckForAchivements();
        }
    }

    /// <summary>
    /// Collects achievement IDs earned by this result: clearing level 1 or level 5 with at least
    /// one star, or earning any star without using a hint.
    /// </summary>
    private void CheckForAchivements() {
        List<string> achievementsUnlocked = new List<string>();
        if(currentLevelIndex == 1 && starCount > 0) {
            achievementsUnlocked.Add("YOUR_FIRST_LEVEL_ACHIEVEMENT_ID");
        }
        if (currentLevelIndex == 5 && starCount > 0) {
            achievementsUnlocked.Add("YOUR_FIFTH_LEVEL_ACHIEVEMENT_ID");
        }
        if (hintsUsed == 0 && starCount > 0) {
            achievementsUnlocked.Add("YOUR_NO_HINT_ACHIEVEMENT_ID");
        }

        if(achievementsUnlocked.Count > 0) {
            if (PlayGamesHelper.Authenticated == false) {
                /*
                 * It means SignIn to Google Play was not called by the time game gets over,
                 * Show popup and ask for authentication and unlock achievement
                 */
                if (PlayGamesHelper.AskForLogin == true) {
                    // Either answer clears AskForLogin, so this prompt is not shown again while
                    // that flag stays false.
                    Popup popup = Popup.Confirm(GameObject.Find("Canvas"), 
                        "Awesome !!!", 
                        "You have unlocked one or more achievements. Do you want to claim it?",
                        delegate {
                        PlayGamesHelper.AskForLogin = false;
                        PlayGamesHelper.UnlockAchievement(achievementsUnlocked);
                        },
                        delegate {
                        PlayGamesHelper.AskForLogin = false;
                    });
                    popup.SetPopupHeight(150);
                }
            } else {
                PlayGamesHelper.UnlockAchievement(achievementsUnlocked);
            }
        }
    }

    IEnumerator UpdateScoreRealTime() {
        yield return new WaitForSeconds(0.1f);
        // Runs on every game over, adding zero when there is no gain; the backend and leaderboard
        // are updated only for a positive gain, and the leaderboard receives the whole profile
        // score rather than the gain.
        ProfileManager.Instance.AddScore(tempScoreToAdd);
        if(tempScoreToAdd > 0) {
            BackendHelper.StoreMaxPlayedDetails();
            if (PlayGamesHelper.Authenticated) {
                PlayGamesHelper.AddScoreToLeaderboard(ProfileManager.Instance.Score);
            }
        }
    }

    private void GameOverPopupBackButton() {
        // The rate prompt is offered until the player accepts it once, recorded in the Rated pref;
        // otherwise the share prompt is offered if the puzzle enables it. Every path ends in
        // GoToMap(true).
        if (RateTheGame == true && PlayerPrefsX.HasKey("Rated") == false) {
            Popup popup = Popup.Confirm(GameObject.Find("Canvas"),
                "Enjoying the game?",
                "Support us by giving 5 stars",
                delegate {
                    ShareAndInvite.LeaveAReview();
                    PlayerPrefsX.SetBool("Rated", true);
                    GoToMap(true);
                },
                delegate {
                    GoToMap(true);
                });
            popup.SetPopupHeight(50);
        } else if (ShareTheGame == true) {
            Popup popup = Popup.Confirm(GameObject.Find("Canvas"),
                "Share The App?",
                "Your friends will also like it.",
                delegate {
                    ShareAndInvite.ShareViaIntent();
                    GoToMap(true);
                },
                delegate {
                    GoToMap(true);
                });
            popup.SetPopupHeight(50);
        } else {
            GoToMap(true);
        }
    }
    private void GameOverPopupNextGameButton() {
        // Uses currentLevelIndex + 1; LoadLevel shows the new-levels alert if that file is missing
        // or past the playable limit.
        LoadLevel(currentMapIndex, currentLevelIndex + 1);
    }
    private void GameOverPopupRetryButton() {
        LoadLevel(currentMapIndex, currentLevelIndex);
    }

    /// <summary>
    /// Creates the progress bar on first request; if a tutorial exists at that moment, the bar is
    /// inserted just before it in sibling order so the tutorial draws above it.
    /// </summary>
    public GameObject GetTimerObj() {
        if(timerObj == null) {
            timerObj = LoaderManager.Instance.EnableLoader(GameObject.Find("Canvas"), LoaderManager.LoaderType.ProgressLoader);
            if(tutorialGameObject != null) { // IF TUTORIAL IS AVAILABLE, SET SIBLING INDEX TO BELOW TUTORIAL
                timerObj.transform.SetSiblingIndex(tutorialGameObject.transform.GetSiblingIndex() - 1);
            }
        }
        return timerObj;
    }

    /** On the bar load screen, this countdown is implemented */
    IEnumerator TimerOperation() {
        // timer is the step count, so the bar gains 1/timer per counted second. Example: Seconds
        // 60 gives steps of 1/59.
        int timer = Seconds - 1;
        Image timerViewFill = GetTimerObj().GetComponent<Slider>().fillRect.GetComponent<Image>();
        int state = 0; // 0: GREEN, 1: YELLOW, 2: RED
        // Each pass waits one second; while paused without continueTimer that second is not
        // counted and Seconds is unchanged.
        while (Seconds > 0) {
            SELVILINDebug.Log("Seconds left to end the level: " + Seconds);
            if (gamePaused == true && continueTimer == false) {
                yield return new WaitForSeconds(1);
            } else {
                yield return new WaitForSeconds(1);
                LoaderManager.Instance.ProgressBarValue += 1f / timer;
                // The first counted second paints green; yellow needs a later second with the bar
                // at 0.6 or more, and red at 0.8, each with an alert sound. With 60 seconds and a
                // bar starting at zero, yellow comes at the 36th counted second (36/59 ≈ 0.61) and
                // red at the 48th (48/59 ≈ 0.81).
                if (state == 0) {
                    timerViewFill.color = Utility.ColorFromInt(140, 198, 63);
                    state = 1;
                } else if (state == 1 && LoaderManager.Instance.ProgressBarValue >= 0.6) {
                    timerViewFill.color = Utility.ColorFromInt(255, 182, 0);
                    SoundManager.Instance.PlayTimerAlertSound(1);
                    state = 2;
                } else if (state == 2 && LoaderManager.Instance.ProgressBarValue >= 0.8) {
                    timerViewFill.color = Utility.ColorFromInt(204, 43, 0);
                    SoundManager.Instance.PlayTimerAlertSound(2);
                    state = 3;
                }
                // Writes back into the puzzle JSON through the Seconds setter, which is also the
                // loop's exit condition.
                Seconds--;
            }
        }
        // Set before CheckForGameOver so the level ends even with words left.
        timeOver = true;
        LevelManager.Instance.CheckForGameOver();
        yield return null;
    }

    #endregion

    #region HINT ANIMATION
    /** This will animate the hint button after 20s of idle time, each time anything changes, this has to be restarted */
    public void StartCountdownToAnimateHint(GameObject hintButton) {
        // Restarting replaces any running countdown so only one watches the button.
        if (hintCountdown != null) {
            StopCoroutine(hintCountdown);
        }
        hintCountdown = StartCoroutine(CountdownToAnimateHint(20, hintButton));
    }
    /// <summary>
    /// Counts down only while unpaused, one step per second. At exactly zero the button starts its
    /// zoom animation; the count then goes negative and the animation keeps running. A word found
    /// or hint used during a step resets the count to countDown and stops the animation. While
    /// paused with the animation running it is frozen with speed 0, and speed 1 resumes it once
    /// play continues.
    /// </summary>
    public IEnumerator CountdownToAnimateHint(int countDown, GameObject hintButton) {
        int tempCountDown = countDown;
        Animator hintAnim = null;
        while (true) {
            if(gamePaused == false) {
                int tempScore = wordDoneCount;
                int tempHintsUsed = hintsUsed;
                if (tempCountDown == 0 && hintButton != null) {
                    hintAnim = AnimationsHelper.ZoomInZoomOut2(hintButton);
                }
                if (hintAnim != null && hintAnim.speed == 0) {
                    hintAnim.speed = 1;
                }
                yield return new WaitForSeconds(1);
                tempCountDown--;
                if (wordDoneCount > tempScore || hintsUsed > tempHintsUsed) {
                    tempCountDown = countDown; // RESET COUNTDOWN
                    if (hintButton != null && hintAnim != null) {
                        AnimationsHelper.StopAnimation(hintButton);
                        hintAnim = null;
                    }
                }
            } else {
                if(gamePaused == true) {
                    if (tempCountDown < 0 && hintButton != null && hintAnim != null) {
                        hintAnim.speed = 0;
                    }
                }
            }
            // Yields a frame on each loop so the paused branch does not spin within one frame; the
            // loop has no exit of its own and ends through StopCoroutine.
            yield return null;
        }
    }
    #endregion

    #region UI BUTTONS
    /*
     * If User clicked from Gameboard, fromGameBoard should be true, else false
     */
    public void GoToMap(bool fromGameBoard = false) {
        if (fromGameBoard == true) {
            // IF USER IS COMING FROM GAMEPLAY BOARD, NO NEED TO REGISTER FOR BACK BUTTON 
            // THAT WAS REGISTERED WHILE COMING TO BOARD
            inGameBoard = false;
        } else {
            // REGISTER FOR BACK BUTTON FOR THIS PAGE
            BackButtonManager.Instance.RegisterForBackButton(true, "Menu", null);
        }
        // LOAD SCENE AND SHOW PROGRESS CIRCLE UNTIL SCENE IS LOADED
        LoaderManager.Instance.LoadSceneWithProgress("Map", GameObject.Find("Canvas"));
    }

    /// <summary>
    /// Saves the stars and score for currentMapIndex and currentLevelIndex whatever the star count,
    /// including zero.
    /// </summary>
    public void LevelUnlockButton(int star, int score) {
        SELVILINDebug.Log("New Level Unlocked");
        GameData.Save(currentMapIndex, currentLevelIndex, star, score);
    }

    private void RefreshLevelData() {
        // Clears the per-play counters and marks the level as not over.
        wordDoneCount = starCount = hintsUsed = 0;
        timeOver = gameOver = false;
    }
    /**
     * goToBoard specifies whether to go to game board or just to refresh the data of target popup
     */
    public void ShowTargets(int mapIndex, int levelIndex, bool goToBoard, bool tapToShowTargets = false) {
        string levelName = "Level " + levelIndex;
        // The theme is wrapped in brackets only when present.
        string themeName = ThemeName != string.Empty ? "(" + ThemeName + ")" : string.Empty;
        Popup popup;
        // Reopened from the board: pauses play, hides Cancel and resumes on OK, leaving level
        // state untouched.
        if (tapToShowTargets) {
            SoundManager.Instance.PlayButtonClickSound();
            gamePaused = true;
            popup = Popup.Target(GameObject.Find("Canvas"), 
                levelName,
                themeName,
                string.Empty,
                delegate {
                    gamePaused = false;
                },
                null);
            popup.transform.Find("Popup/Buttons/Cancel").gameObject.SetActive(false);
        } else {
            popup = Popup.Target(GameObject.Find("Canvas"),
                levelName,
                themeName,
                string.Empty,
                delegate {
                    // The OK handler starts the level: it registers a back button that, after a
                    // warning, stops the timer and goes to the map, fixes the current indices,
                    // clears extra words, then starts the timer directly or after loading the game
                    // scene.
                    BackButtonManager.Instance.RegisterForBackButtonWithWarning(true, "Map",
                        delegate {
                            StopCoroutine("TimerOperation");
                            GoToMap(true);
                        },
                        delegate {
                            gamePaused = !gamePaused;
                        });
                    currentMapIndex = mapIndex;
                    currentLevelIndex = levelIndex;
                    // Emptied so that CheckExtraWord reloads this level's saved list on its first
                    // call.
                    extraWords.Clear();
                    if (goToBoard) {
                        // The timer starts only after the scene finishes loading, and only for
                        // levels with a time limit.
                        LoaderManager.Instance.LoadSceneWithCallback(GameName, delegate {
                            if(Seconds > 0)
                                StartCoroutine("TimerOperation");
                        });
                    }
                    else if (goToBoard == false && Seconds > 0) {
                        StartCoroutine("TimerOperation");
                    }
                    if (!InGameBoard) {
                        inGameBoard = true;
                    }
                    // Unpaused last, after the timer has been started.
                    gamePaused = false;
                },
                delegate {
                    // Cancel returns to the map only when the popup was opened from a board; from
                    // the Map it does nothing here.
                    if (goToBoard == false) {
                        GoToMap(true);
                    }
                });
            InjectFriendProgress(popup, mapIndex, levelIndex);
        }

        // ADD ALL THE TARGETS;
        foreach (string item in Targets) {
            GameObject go = Instantiate(targetPrefab);
            go.GetComponent<Target>().SetTarget(Target.Status.Blank, item);
            popup.AddGameObject(Popup.Element.Body, go);
        }
        popup.SetPopupHeight(Targets.Count * 75);
    }

    /// <summary>
    /// Injects the friend progress.
    /// </summary>
    public void InjectFriendProgress(Popup popupObj, int mapIndex, int levelIndex) {
        // Added to the popup's root element rather than its body with the target rows.
        GameObject friendProgressGameObj = Instantiate(friendProgressPrefab);
        friendProgressGameObj.GetComponent<FriendProgress>().Initialize(mapIndex, levelIndex);
        popupObj.AddGameObject(Popup.Element.Root, friendProgressGameObj);
    }

    // CALLED WHEN CLICKING HINT BUTTON
    public void UseHint(UnityAction okButton, UnityAction cancelButton) {
        SoundManager.Instance.PlayButtonClickSound();
        // A free hint is spent first; only when none remain does the hint cost money, and with too
        // little money the player is offered the shop.
        if (ProfileManager.Instance.Hint > 0) {
            ProfileManager.Instance.DeductHint();
            okButton();
        } else {
            // Paused while deciding; the money branch unpauses at once, while the popup branch
            // stays paused until Cancel, and choosing the shop leaves okButton uncalled.
            gamePaused = true;
            if (ProfileManager.Instance.Money >= Constants.hintPrice) {
                gamePaused = false;
                ProfileManager.Instance.DeductMoney(Constants.hintPrice);
                AnimationsHelper.StartMoneyDeductionAnimation(GameObject.Find("Hint"), "-" + Constants.hintPrice.ToString("n0"));
                okButton();
            } else {
                Popup popup = Popup.Confirm(GameObject.Find("Canvas"),
                    "Oops!",
                    "You don't have enough banana!!! \n Want to purchase some?",
                    delegate {
                        LevelManager.Instance.ToggleShopPanel();
                    },
                    delegate {
                        gamePaused = false;
                        cancelButton();
                    });
                popup.SetPopupHeight(150);
            }
        }
    }
    #endregion

    #region SHOP PANEL
    public void ToggleShopPanel() { // CALLED WHEN SHOP BUTTON OR BACK BUTTON OF PANEL IS CLICKED
        // Built once under the Canvas; its footer button is wired to this same method so it closes
        // the panel.
        if (shopPanel == null) {
            shopPanel = Instantiate(shopPanelPrefab);
            shopPanel.transform.SetParent(GameObject.Find("Canvas").transform, false);
            shopPanel.transform.Find("Panel/Footer").GetComponent<Button>().onClick.AddListener(ToggleShopPanel);
        }
        shopPanel.SetActive(!shopPanel.activeInHierarchy);
        // Game pause follows panel visibility, so closing the shop resumes play.
        gamePaused = shopPanel.activeInHierarchy;
        shopPanel.transform.SetAsLastSibling();
        SoundManager.Instance.PlayButtonClickSound();
        if (shopPanel.activeInHierarchy) {
            // The back-button entry is keyed by the panel's name, so opening and closing add and
            // remove the same entry.
            BackButtonManager.Instance.RegisterForBackButton(false, shopPanel.name, ToggleShopPanel);
            Utility.SendAnalytics("Shop");
        } else {
            BackButtonManager.Instance.DeregisterForBackButton(shopPanel.name);
        }
    }

    #endregion

    #region TUTORIAL
    public void ShowTutorial(UnityAction<Tutorial> nextButton, UnityAction<Tutorial> skipButton) {
        GameObject tutorialPanelPrefab = Resources.Load("Prefabs/Common/Tutorial") as GameObject;
        // Kept in tutorialGameObject so GetTimerObj can order the timer bar beneath it.
        tutorialGameObject = Instantiate(tutorialPanelPrefab);
        tutorialGameObject.transform.SetParent(GameObject.Find("Canvas").transform, false);
        Tutorial tutorial = tutorialGameObject.GetComponent<Tutorial>();
        tutorial.next.onClick.AddListener(delegate {
            SoundManager.Instance.PlayButtonClickSound();
            nextButton(tutorial);
        });
        tutorial.skip.onClick.AddListener(delegate {
            SoundManager.Instance.PlayButtonClickSound();
            skipButton(tutorial);
        });
        // Invoking next once shows the first tutorial step right away, also playing the click
        // sound.
        tutorial.next.onClick.Invoke();
    }
    #region EXTRA WORDS
    public void CheckExtraWord(string generatedString, GameObject lastSelectedPoint) {
        // On the first call of a play the list is empty: if this level has no saved list an empty
        // one is stored, else the saved list is loaded, so extra words persist across plays.
        // Example key for map 1, level 4: ExtraWord_level_1_4.
        if(extraWords.Count() == 0) {
            if (!PlayerPrefsX.HasKey("ExtraWord_level_" + currentMapIndex + 
                "_" + currentLevelIndex)) {
                PlayerPrefsX.SetStringArray("ExtraWord_level_" + currentMapIndex + 
                    "_" + currentLevelIndex, extraWords.ToArray());
            } else {
                extraWords = new List<string>(PlayerPrefsX.GetStringArray("ExtraWord_level_" + 
                    currentMapIndex + "_" + currentLevelIndex));
            }
        }

        StartCoroutine(StartQueryThread(generatedString, lastSelectedPoint));
    }

    private void CheckingExtraWord(string generatedString) {
        // Runs on a background thread. Null words or words shorter than
        // Constants.minNumberOfLetterInWord get 0 without a query. The lookup ignores case; a
        // dictionary hit not in the level's words gives 1 if new or -1 if already found, and
        // anything else gives 0.
        if (generatedString != null && generatedString.Length >= Constants.minNumberOfLetterInWord) {
            Dictionary d = dbConnection.Connection.Table<Dictionary>()
                .Where(x => x.Words.ToLower() == generatedString.ToLower()).FirstOrDefault();
            if (d != null && !words.Contains(d.ToString()) && !extraWords.Contains(generatedString)) {
                extraWordStatus = 1;
            } else if (d != null && !words.Contains(d.ToString()) && extraWords.Contains(generatedString)) {
                extraWordStatus = -1;
            } else {
                extraWordStatus = 0;
            }
        } else
            extraWordStatus = 0;
    }

    IEnumerator StartQueryThread(string word, GameObject go) {
        // The dictionary lookup runs off the main thread, and its result comes back only through
        // extraWordStatus, so one lookup runs at a time.
        yield return new WaitUntil(() => !extraWordChecking);
        // The flag is claimed before the thread starts, so a queued call keeps waiting until this
        // one finishes.
        extraWordChecking = true;
        System.Threading.Thread t = new System.Threading.Thread(() => CheckingExtraWord(word));
        t.Start();
        t.IsBackground = true;
        // The main thread polls each frame until the worker writes a status other than -2.
        yield return new WaitUntil(() => extraWordStatus > -2);

        t.Abort();
        ExtraWordAnimation(word, go);
        // Reset to -2 before the flag is released, so the next lookup does not read this word's
        // result.
        extraWordStatus = -2;
        extraWordChecking = false;
        yield return null;
    }

    public void ExtraWordAnimation(string word, GameObject lastSelectedPoint) {
        // Status 1 records the word, saves the level's list to PlayerPrefs and pays 2 money; -1
        // shows +0; 0 plays the wrong-action sound. Any other value does nothing.
        if (extraWordStatus == 1) {
            extraWords.Add(word);
            PlayerPrefsX.SetStringArray("ExtraWord_level_" + currentMapIndex + 
                "_" + currentLevelIndex, extraWords.ToArray());
            SELVILINDebug.Log("Extra Word Found: " + word);
            ProfileManager.Instance.AddMoney(2);
            SoundManager.Instance.PlayMoneySound();
            AnimationsHelper.StartMoneyDeductionAnimation(lastSelectedPoint, "+2\n" + word);
        } else if (extraWordStatus == -1) {
            SELVILINDebug.Log("Already found this extra word: " + word);
            AnimationsHelper.StartMoneyDeductionAnimation(lastSelectedPoint, "+0");
        } else if (extraWordStatus == 0) {
            SoundManager.Instance.PlayWrongActionSound();
        }
    }

    #endregion
    #endregion
}

/*
 * Runs a word-search level: the player marks a straight run of letters by tapping cells one at a
 * time or by dragging a line across them, and each run goes to Submit. Reset fills stringGrid and
 * the board from the level's solution grid, builds the valid-word list and clears drawn lines. Tap
 * selection keeps selectedPoints ordered along currentDirection. Drag selection takes the cells
 * between the start and end cells and accepts only rows, columns and exact diagonals. Hints run as
 * a small state machine in HintProvider, tracked by currentHintWord and currentHintStatus: first a
 * word's first letter is highlighted, then the whole word is submitted, with an extra naming step
 * on pro levels.
 */
using System.Collections.Generic;
using System.Linq;
using Gamelogic.Grids;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Word finder game class.
/// </summary>
public partial class WordFinder : CustomGridMaker<LetterTextTile> {
    public Color textColor = Color.white;
    public Color hintColor = Color.blue;
    public Color wordFoundColor = Color.black;

    public Text scoreText, validWordsText;
    public GameObject reviewTutorial;

    /// <summary>
    /// Same shape as Grid, holding each cell's solution letter as a string, including '-' for cells
    /// outside any word.
    /// </summary>
    private RectGrid<string> stringGrid;
    /// <summary>
    /// Tapped cells ordered along currentDirection, so First and Last are the two ends of the run.
    /// Drag and hint paths overwrite it before calling Submit.
    /// </summary>
    private LinkedList<RectPoint> selectedPoints;
    /// <summary>
    /// Either RectPoint.South or RectPoint.East, fixed when a second cell is tapped and used to
    /// grow the run at either end.
    /// </summary>
    private RectPoint currentDirection;
    private int wordCount;
    private DrawLine drawLine;
    /// <summary>
    /// currentCell is the last visible cell the drag passed over; startCell and endCell bound the
    /// dragged range.
    /// </summary>
    private LetterTextTile currentCell, startCell, endCell;
    /// <summary>
    /// Path of the word being hinted, as found by SearchWordSingleDirection; its first entry is the
    /// word's first letter.
    /// </summary>
    private List<RectPoint> currentHintPointList = null;
    /// <summary>
    /// Words shown to the player; a word can be replaced by a color-tagged copy of itself.
    /// </summary>
    private List<string> validWordsList;
    private List<string> wordsCompleted;
    private string currentHintWord = null;
    private int currentHintStatus = 0; // 0-End Hint, 1-Start Hint, 2-Second step
    private int tutorialStep;
    private bool tutorialShown;
    /// <summary>
    /// Cell object given the zoom animation for the current hint; RefreshHintProvider drops it.
    /// </summary>
    private GameObject animatingChar;

    private void Start()
    {
        // DrawLine must be on the same object; Reset uses it to clear lines and set their width.
        drawLine = transform.GetComponent<DrawLine>();
        Dimensions = new VectorPoint(LevelManager.Instance.Dimension.x, LevelManager.Instance.Dimension.y);
        LevelManager.Instance.StartCountdownToAnimateHint(GameObject.Find("Hint"));
        Reset();
    }

    protected override void Update()
    {
        base.Update();
        // ShowTutorial sets tutorialShown at once, so this fires once until ReviewTutorial clears
        // the flag.
        if (!LevelManager.Instance.GamePaused && !tutorialShown) {
            ShowTutorial();
        }
    }

    public void ShowTutorial()
    {
        tutorialShown = true;
        tutorialStep = 0;
        // Level 1 points in turn at the Hint button, the score, the word list and the grid, and
        // then ends. Level 5 points only at the timer. Other levels show nothing, but the flag
        // stays set.
        if (LevelManager.Instance.CurrentLevel == 1) {
            LevelManager.Instance.ShowTutorial((Tutorial tutorial) =>
            {
                if (tutorialStep == 0) {
                    tutorial.SetPointer(GameObject.Find("Hint").GetComponent<RectTransform>(), Tutorial.Direction.Right);
                    tutorial.text.text = "When you get stuck, tap here for hints.";
                    tutorialStep++;
                }
                else if (tutorialStep == 1) {
                    tutorial.SetPointer(scoreText.GetComponent<RectTransform>(), Tutorial.Direction.BottomRight);
                    tutorial.text.text = "Stars scored by you in this level. Also tap here to view level targets.";
                    tutorialStep++;
                }
                else if (tutorialStep == 2) {
                    tutorial.SetPointer(validWordsText.GetComponent<RectTransform>(), Tutorial.Direction.Bottom);
                    tutorial.text.text = "All the words you may find in the grid.";
                    tutorialStep++;
                }
                else if (tutorialStep == 3) {
                    tutorial.SetPointer(GameObject.Find("Grid").GetComponent<RectTransform>(), Tutorial.Direction.Top);
                    tutorial.text.text = "The game grid containing the hidden words.";
                    tutorialStep++;
                }
                else {
                    tutorial.EndTutorial();
                    reviewTutorial.SetActive(true);
                }
            },
            (Tutorial tutorial) =>
            {
                tutorial.EndTutorial();
                reviewTutorial.SetActive(true);
            });
        }
        else if (LevelManager.Instance.CurrentLevel == 5) {
            LevelManager.Instance.ShowTutorial((Tutorial tutorial) =>
            {
                if (tutorialStep == 0) {
                    tutorial.SetPointer(LevelManager.Instance.GetTimerObj().GetComponent<RectTransform>(), Tutorial.Direction.Bottom);
                    tutorial.text.text = "This bar shows the time left to complete the puzzle.";
                    tutorialStep++;
                }
                else {
                    tutorial.EndTutorial();
                    reviewTutorial.SetActive(true);
                }
            },
            (Tutorial tutorial) =>
            {
                tutorial.EndTutorial();
                reviewTutorial.SetActive(true);
            });
        }
    }

    /// <summary>
    /// Reviews the tutorial.
    /// </summary>
    public void ReviewTutorial()
    {
        // With the flag cleared, Update replays the tutorial on the next unpaused frame.
        tutorialShown = false;
        reviewTutorial.SetActive(false);
    }

    /// <summary>
    /// Handles back button actions.
    /// </summary>
    public void BackButton()
    {
        SoundManager.Instance.PlayButtonClickSound();
        BackButtonManager.Instance.TriggerBackButton();
    }

    /// <summary>
    /// Resets all the elements to original state.
    /// </summary>
    public void Reset()
    {
        selectedPoints = new LinkedList<RectPoint>();
        wordCount = 0;
        UpdateWordCountText();
        // CloneStructure gives a string grid of the same shape, nulled and then filled below.
        stringGrid = (RectGrid<string>)Grid.CloneStructure<string>();
        stringGrid.TransformValues((string c) => null);

        wordsCompleted = new List<string>();
        // Words hands out a copy, so marking found words below changes only this list.
        validWordsList = LevelManager.Instance.Words;
        validWordsText.text = string.Empty;

        // Pro levels hide the word list, and UpdateValidWordsText then leaves its text untouched.
        if (LevelManager.Instance.ProLevel) {
            validWordsText.gameObject.SetActive(false);
        }
        UpdateValidWordsText();

        foreach (var p in Grid) {
            // A '-' cell keeps '-' in stringGrid but shows a blank and is hidden, so OnDragStart
            // ignores it.
            stringGrid[p] = LevelManager.Instance.Grid[p.X][p.Y].ToString();
            var letterStr = stringGrid[p];
            Grid[p].Text = letterStr != "-" ? letterStr : " ";
            if (letterStr == "-") {
                Grid[p].Visible = false;
            }
            // Every cell goes back to textColor, dropping hint and found colors from an earlier
            // round.
            Grid[p].Color = textColor;
        }

        drawLine.RemoveAllLines();
        // The line width is 75 percent of the first cell's width: a cell 80 units wide gives 80 /
        // 100 * 75 = 60.
        float xDelta = Grid[Grid.First()].SizeDelta.x;
        drawLine.LineWidth = xDelta / 100 * 75;
    }

    /// <summary>
    /// Updates the valid words text.
    /// </summary>
    /// <param name="word">Word.</param>
    private void UpdateValidWordsText(string word = null)
    {
        // The word must still appear in its plain form, since IndexOf matches the exact string.
        // Its entry becomes a rich-text color tag, so later lookups of that word no longer match
        // it.
        if (word != null) {
            validWordsList[validWordsList.IndexOf(word)] = $"<color=#875A00AA>{word}</color>";
        }
        // On pro levels the list text only ever shows a hinted word.
        if (!LevelManager.Instance.ProLevel) {
            // Entries are joined with commas into the single list label.
            validWordsText.text = string.Join(", ", validWordsList.ToArray());
        }
    }

    /// <summary>
    /// Updates word count text.
    /// </summary>
    private void UpdateWordCountText()
    {
        scoreText.text = wordCount.ToString();
        LevelManager.Instance.UpdateScore(wordCount);
        // The two score images swap as the count reaches one, and a Reset back to zero swaps them
        // back.
        if (wordCount <= 1) {
            Image[] images = scoreText.transform.GetComponentsInChildren<Image>();
            images[0].enabled = wordCount == 0;
            images[1].enabled = wordCount == 1;
        }
    }

    /// <summary>
    /// Starts the hints.
    /// </summary>
    public void StartHints()
    {
        if (!LevelManager.Instance.GamePaused) {
            isInteractive = false;

            // Board input stays off until UseHint calls back; its second callback turns input on
            // again.
            LevelManager.Instance.UseHint(() => HintProvider(), () => isInteractive = true);
        }
    }

    /// <summary>
    /// Hints the provider.
    /// </summary>
    public void HintProvider()
    {
        // A hint in progress moves on. Status 1 shows the word's first letter, and status 2
        // selects and submits the whole word. If the word was found in the meantime, neither
        // branch runs.
        if (currentHintWord != null && currentHintStatus != 0) {
            if (!wordsCompleted.Contains(currentHintWord) && currentHintStatus == 1) {
                // Only the first point is selected, just long enough for
                // ChangeSelectedCellsTextColor to paint it. The selection is then cleared so taps
                // start fresh, and status 2 makes the next hint finish the word.
                currentHintPointList = SearchWordSingleDirection(stringGrid, currentHintWord, SearchDirection.All, true);
                selectedPoints.AddFirst(currentHintPointList[0]);
                ChangeSelectedCellsTextColor(hintColor);
                selectedPoints.Clear();
                currentHintStatus = 2;

                animatingChar = Grid[currentHintPointList[0]].gameObject;
                AnimationsHelper.ZoomInZoomOut(animatingChar);
            }
            else if (!wordsCompleted.Contains(currentHintWord) && currentHintStatus == 2) {
                if (currentHintPointList.Count > 0) {
                    // The whole path is selected in order and submitted as if the player had
                    // marked it, and status 0 lets the next hint pick a new word.
                    foreach (var point in currentHintPointList) {
                        selectedPoints.AddLast(point);
                    }
                    Submit();
                }
                currentHintStatus = 0;
            }
        }
        else {
            // With no hint in progress, the first word in list order not yet completed is chosen.
            foreach (var word in LevelManager.Instance.Words) {
                if (!wordsCompleted.Contains(word)) {
                    currentHintWord = word;
                    // On a pro level this hint only names the word in the hidden list, so the
                    // first letter needs another hint; in all, a word takes three hints there and
                    // two elsewhere. Elsewhere, the recursive call goes straight to the status 1
                    // branch.
                    if (LevelManager.Instance.ProLevel) {
                        validWordsText.gameObject.SetActive(true);
                        validWordsText.text = currentHintWord;
                        currentHintStatus = 1;
                    }
                    else {
                        currentHintStatus = 1;
                        HintProvider();
                        // Returning here keeps the hint from being counted twice, since the inner
                        // call already re-enables input and records it.
                        return;
                    }
                    break;
                }
            }
        }

        // Every path that reaches this point turns input back on and records one hint.
        isInteractive = true;
        LevelManager.Instance.HintUsed();
        Utility.SendAnalytics("HintTaken");
    }

    /// <summary>
    /// Refreshes the hint provider.
    /// </summary>
    public void RefreshHintProvider()
    {
        // Drops the hint in progress so the next HintProvider call starts with a new word; on pro
        // levels it also blanks the word shown for the hint.
        animatingChar = null;
        currentHintStatus = 0;
        if (currentHintPointList != null) {
            currentHintPointList.Clear();
        }
        currentHintWord = null;
        if (LevelManager.Instance.ProLevel) {
            validWordsText.text = null;
        }
    }

    /// <summary>
    /// Raises the click event.
    /// </summary>
    protected override void OnClick(CustomGridMessage obj)
    {
        var clickedPoint = obj.clickedPoint;
        // The first tap starts a new run.
        if (!selectedPoints.Any()) {
            selectedPoints.AddFirst(clickedPoint);
        }
        else if (selectedPoints.Count == 1) {
            var startPoint = selectedPoints.First.Value;
            // A neighbour at distance 1 fixes the direction: the same X gives South, otherwise
            // East. A tap one step along that direction goes at the end; otherwise it is the step
            // before the start and goes at the front, so the list stays ordered.
            if (startPoint.DistanceFrom(clickedPoint) == 1) {
                currentDirection = startPoint.X == clickedPoint.X
                    ? RectPoint.South
                    : RectPoint.East;

                if (startPoint + currentDirection == clickedPoint) {
                    selectedPoints.AddLast(clickedPoint);
                }
                else {
                    selectedPoints.AddFirst(clickedPoint);
                }
            }
            else {
                // A tap farther away replaces the single start cell.
                selectedPoints.RemoveFirst();
                selectedPoints.AddFirst(clickedPoint);
            }
        }
        else if (clickedPoint == selectedPoints.First.Value) {
            // Tapping either end removes that end; once one cell is left, the next tap can set a
            // new direction.
            selectedPoints.RemoveFirst();
        }
        else if (clickedPoint == selectedPoints.Last.Value) {
            selectedPoints.RemoveLast();
        }
        else if (clickedPoint == selectedPoints.Last.Value + currentDirection) {
            // A tap one step beyond either end extends the run along currentDirection. Any other
            // cell outside the run starts a new one, and a tap inside the run leaves it unchanged.
            selectedPoints.AddLast(clickedPoint);
        }
        else if (clickedPoint == selectedPoints.First.Value - currentDirection) {
            selectedPoints.AddFirst(clickedPoint);
        }
        else if (!selectedPoints.Contains(clickedPoint)) {
            selectedPoints.Clear();
            selectedPoints.AddFirst(clickedPoint);
        }

        // Submit runs only when at least two cells are selected and SelectedWord returns a word.
        if (selectedPoints.Count >= 2 && SelectedWord() != null) {
            Submit();
        }
    }

    /// <summary>
    /// Raises the drag starts event.
    /// </summary>
    override protected void OnDragStart(CustomGridMessage obj)
    {
        // Hidden cells and repeats of the same cell are skipped, so currentCell stays on the last
        // visible cell. The line starts at the first such cell, while drawLine is not yet
        // dragging.
        if (currentCell != Grid[obj.clickedPoint] && Grid[obj.clickedPoint].Visible) {
            currentCell = Grid[obj.clickedPoint];
            if (!drawLine.IsDragging) {
                startCell = currentCell;
                drawLine.StartLine(currentCell.LocalPosition);
            }
        }
    }

    /// <summary>
    /// Raises the drag end event.
    /// </summary>
    override protected void OnDragEnd(CustomGridMessage obj)
    {
        endCell = currentCell;
        var cells = GetCellsInRange(startCell, endCell);
        // The range is kept if its first and last cells share a column, share a row, or differ
        // equally in X and Y. For example, (1,1) to (4,4) gives 3 and 3 and passes, while (1,1) to
        // (4,2) gives 3 and 1, so the line is cleared and nothing is submitted.
        if (cells.First().X != cells.Last().X) {
            if (cells.First().Y != cells.Last().Y) {
                if (Mathf.Abs(cells.First().X - cells.Last().X) !=
                    Mathf.Abs(cells.First().Y - cells.Last().Y)) {
                    drawLine.ClearLine();
                    selectedPoints.Clear();
                    return;
                }
            }
        }

        // The selection is replaced by the range in its order before Submit reads it.
        selectedPoints.Clear();
        cells.ForEach(point =>
        {
            selectedPoints.AddLast(point);
        });
        Submit();
    }

    /// <summary>
    /// Taps to show target.
    /// </summary>
    public void TapToShowTargets()
    {
        // Shows the targets for the current map and level.
        LevelManager.Instance.ShowTargets(LevelManager.Instance.CurrentMapIndex, LevelManager.Instance.CurrentLevel, false, true);
    }
}

/*
 * Runs a fill-in answer level: the player picks a letter from a tray of tiles and places it in a
 * board cell. The tray holds one tile per character of every answer word plus one blank. Start
 * builds the tray, and Reset loads stringGrid with the solution letters, hides the '-' cells and
 * relabels the tray. Tray clicks set currentSelectedLetter, and board clicks pass it to AddLetter,
 * which keeps letterRepeatCount and tray visibility in step with the board. AddLetter then calls
 * SubmitBoard, whose callback runs Submit to lock a correct new word or clear its cells. Hints go
 * through StartHints and HintProvider, which fill and lock one cell of an unfinished word.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gamelogic.Grids;
using UnityEngine;
using UnityEngine.UI;

using Random = UnityEngine.Random;

/// <summary>
/// Find the answer game class.
/// </summary>
public class FindTheAnswer : CustomGridMaker<LetterButtonTile>, ILetterTileButtonListener<LetterButtonTile> {
    public Color cellColor;
    public GameObject letterPanel;
    public LetterButtonTile letterCellPrefab;
    public Text scoreText, clue;
    public GameObject reviewTutorial;

    /// <summary>
    /// Holds the text of the last tray tile clicked, or empty when nothing is chosen. It is cleared
    /// after a letter is placed but kept when it is the blank, and previousSelectedTile is the tile
    /// it came from.
    /// </summary>
    private string currentSelectedLetter = string.Empty;
    private LetterButtonTile previousSelectedTile;
    /// <summary>
    /// Words already scored, so Submit never counts a word twice; it is also passed to SubmitBoard
    /// and replaced on Reset.
    /// </summary>
    private List<string> wordsCompleted = new List<string>();
    private List<RectPoint> currentMoves;
    private string currentWordPlayed = string.Empty;
    /// <summary>
    /// Same shape as Grid, but holds each cell's solution letter as a one-character string, while
    /// Grid holds what the player has placed.
    /// </summary>
    private RectGrid<string> stringGrid;
    private int wordCount;
    /// <summary>
    /// Maps each tray letter to how many of its tiles are still free; the blank is never a key, so
    /// placing a blank leaves the tray counts alone.
    /// </summary>
    private Dictionary<string, int> letterRepeatCount = new Dictionary<string, int>();
    /// <summary>
    /// Every character of every word plus one blank, sorted. Its count fixes how many tray tiles
    /// Start creates, and Reset labels those tiles from it by position.
    /// </summary>
    private List<char> letters;
    private int tutorialStep;
    /// <summary>
    /// Stops Update from reopening the tutorial every frame; ReviewTutorial clears it.
    /// </summary>
    private bool tutorialShown;

    private void Start()
    {
        // Board size comes from the level data and must be set before Reset walks Grid.
        Dimensions = new VectorPoint(LevelManager.Instance.Dimension.x, LevelManager.Instance.Dimension.y);
        letters = new List<char>();
        foreach (var word in LevelManager.Instance.Words) {
            letters.AddRange(word.ToCharArray());
        }

        // The blank lets the player erase cells; as a space it sorts before every letter, so it
        // labels the first tray tile.
        letters.Add(' ');
        letters.Sort();
        // The tray layout's cell size is matched to the prefab so the tiles keep their own size.
        letterPanel.GetComponent<GridLayoutGroup>().cellSize = letterCellPrefab.GetComponent<RectTransform>().rect.size;

        // Tiles are only created and named here; their letters are assigned in Reset.
        for (int i = 0; i < letters.Count; i++) {
            var tile = Instantiate(letterCellPrefab);
            tile.transform.SetParent(letterPanel.transform, false);
            tile.name = "Letter_" + i;
        }

        // Only the first clue of the level is shown.
        clue.text = LevelManager.Instance.Clues[0];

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

    /// <summary>
    /// Shows the tutorial related to the current game.
    /// </summary>
    public void ShowTutorial()
    {
        tutorialShown = true;
        tutorialStep = 0;
        // Only level 4 has a tutorial here; on other levels the flag is still set, so Update stops
        // calling this.
        if (LevelManager.Instance.CurrentLevel == 4) {
            // The first callback steps through the tutorial: step 0 points at the clue, and the
            // next call ends it. The second callback ends it at once, and both paths show the
            // review button.
            LevelManager.Instance.ShowTutorial((Tutorial tutorial) =>
            {
                if (tutorialStep == 0) {
                    tutorial.SetPointer(clue.GetComponent<RectTransform>(), Tutorial.Direction.Top);
                    tutorial.text.text = "The clue to your answer.";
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
        // With the flag cleared, Update replays the tutorial on the next frame the game is not
        // paused.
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
    /// To color the grid board cell.
    /// </summary>
    /// <param name="point">Index.</param>
    /// <param name="text">Text.</param>
    private void MakeGridCellUsed(RectPoint point, string text)
    {
        // Cells already marked Used, such as hidden '-' cells, locked words and hinted cells, are
        // left unchanged, so a locked cell cannot be refilled.
        if (Grid != null && Grid.Contains(point) && !Grid[point].Used) {
            Grid[point].Text = text;
            Grid[point].Color = cellColor;
            Grid[point].Used = true;
        }
    }

    /// <summary>
    /// To remove the color from the grid board cell.
    /// </summary>
    /// <param name="point">Index.</param>
    private void MakeGridCellUnused(RectPoint point)
    {
        // Unlike MakeGridCellUsed this ignores Used, and it sets the text to empty rather than to
        // a blank.
        if (Grid != null && Grid.Contains(point)) {
            Grid[point].Text = string.Empty;
            Grid[point].Color = cellColor;
            Grid[point].Used = false;
        }
    }

    /// <summary>
    /// Resets all the elements to originals state.
    /// </summary>
    public void Reset()
    {
        wordCount = 0;
        UpdateWordCountText();
        // CloneStructure gives a string grid of the same shape, nulled and then filled below with
        // the solution.
        stringGrid = (RectGrid<string>)Grid.CloneStructure<string>();
        stringGrid.TransformValues((string c) => null);
        wordsCompleted = new List<string>();

        foreach (var p in Grid) {
            stringGrid[p] = LevelManager.Instance.Grid[p.X][p.Y].ToString();

            Grid[p].isInteractive = false;
            MakeGridCellUnused(p);

            // '-' marks a cell that belongs to no word. This runs after MakeGridCellUnused cleared
            // Used, so the cell ends hidden and Used, and OnClick and MakeGridCellUsed leave it
            // alone.
            if (LevelManager.Instance.Grid[p.X][p.Y] == '-') {
                Grid[p].Visible = false;
                Grid[p].Used = true;
            }
        }

        currentMoves = new List<RectPoint>();
        previousSelectedTile = null;

        int i = 0;
        // Tray tiles, hidden ones included, are relabelled in the sorted order of letters, so each
        // letter's count starts at how many times it occurs across all words.
        letterRepeatCount.Clear();
        foreach (var tile in letterPanel.GetComponentsInChildren<LetterButtonTile>(true)) {
            tile.Used = false;
            tile.Visible = true;
            // This relies on the tray holding exactly letters.Count tiles, as Start creates them.
            tile.Text = letters[i++].ToString();

            // The blank tile becomes the selected tile and is not counted.
            if (tile.Text == " ") {
                previousSelectedTile = tile;
            }
            else if (!letterRepeatCount.ContainsKey(tile.Text)) {
                letterRepeatCount.Add(tile.Text, 1);
            }
            else if (letterRepeatCount.ContainsKey(tile.Text)) {
                letterRepeatCount[tile.Text]++;
            }
        }
    }

    /// <summary>
    /// Updates word count text.
    /// </summary>
    private void UpdateWordCountText()
    {
        scoreText.text = wordCount.ToString();
        // The same count is pushed to LevelManager as the level score.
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
    /// Adds the letter to answer.
    /// </summary>
    /// <param name="point">Point.</param>
    /// <param name="letter">Letter.</param>
    public void AddLetter(RectPoint point, string letter)
    {
        // If the cell already holds a real letter, that letter's tile goes back to the tray first.
        // The first matching tile that is Used and hidden is shown again, and its count rises.
        // Empty cells and blanks skip this.
        if (Grid[point].Text != null && Grid[point].Text != " ") {
            foreach (var button in letterPanel.GetComponentsInChildren<LetterButtonTile>(true)) {
                if (Grid[point].Text == button.Text && button.Used && !button.Visible) {
                    letterRepeatCount[Grid[point].Text]++;
                    if (letterRepeatCount[Grid[point].Text] > 0) {
                        button.Used = false;
                        button.Visible = true;
                    }

                    break;
                }
            }
        }

        // Counts the unused tiles of the placed letter seen so far.
        int j = 0;
        Grid[point].Text = letter;
        // The blank is not a key, so placing it only overwrites the cell text.
        if (letterRepeatCount.ContainsKey(letter)) {
            letterRepeatCount[letter]--;
            // A matching tile already marked Used is hidden first. Otherwise the unused tile at
            // position remaining+1 is taken: with three unused A tiles shown, placing an A drops
            // the count from 3 to 2, and j reaches 3 at the third A, which is marked Used and
            // hidden.
            foreach (var tile in letterPanel.GetComponentsInChildren<LetterButtonTile>()) {
                if (Grid[point].Text == tile.Text) {
                    if (tile.Used) {
                        tile.Visible = false;
                        break;
                    }
                    else {
                        j++;
                        if (j >= letterRepeatCount[letter] + 1) {
                            tile.Used = true;
                            tile.Visible = false;
                            break;
                        }
                    }
                }
            }
        }

        // When SubmitBoard reports a word and its cells through this callback, they are stored and
        // checked by Submit.
        SubmitBoard(stringGrid, wordsCompleted, false, SearchDirection.HorizontalAndVertical, false, (string word, List<RectPoint> moves) =>
        {
            currentMoves = moves;
            currentWordPlayed = word;
            Submit();
        });
    }

    /// <summary>
    /// Submit for checking.
    /// </summary>
    public void Submit()
    {
        // An empty move list is never a correct answer.
        var correctAnswer = currentMoves.Count != 0;

        // Every cell of the word must hold its solution letter; one mismatch rejects the word.
        foreach (var move in currentMoves) {
            if (
                LevelManager.Instance.Grid[move.X][move.Y].ToString() !=
                Grid[move].Text) {
                correctAnswer = false;
                break;
            }
        }

        if (correctAnswer) {
            correctAnswer = false;

            // The word must also be in the level's word list and not yet completed. A word listed
            // twice is scored once, since wordsCompleted blocks the second match.
            foreach (var word in LevelManager.Instance.Words) {
                if (word == currentWordPlayed && !wordsCompleted.Contains(word)) {
                    foreach (var move in currentMoves) {
                        MakeGridCellUsed(move, Grid[move].Text);
                    }

                    wordsCompleted.Add(word);
                    ++wordCount;
                    SoundManager.Instance.PlayCorrectActionSound();
                    UpdateWordCountText();
                    currentMoves.Clear();
                    correctAnswer = true;
                }
            }
        }

        // On a mismatch or repeat the cells are cleared and their letters go back to the tray.
        if (!correctAnswer) {
            // AddLetter with the blank must run before the cell is emptied, because AddLetter
            // reads the cell's current letter to find the tray tile to give back.
            foreach (var move in currentMoves) {
                AddLetter(move, " ");
                MakeGridCellUnused(move);
            }
        }
        currentMoves.Clear();
    }

    /// <summary>
    /// Raises the click event.
    /// </summary>
    /// <param name="tile">Tile.</param>
    public void OnClick(LetterButtonTile tile)
    {
        SoundManager.Instance.PlayButtonClickSound();
        // Switching to a different tile releases the previous tile's Used mark; clicking the same
        // tile again keeps it.
        if (currentSelectedLetter != string.Empty && previousSelectedTile != tile && previousSelectedTile != null) {
            previousSelectedTile.Used = false;
        }
        currentSelectedLetter = tile.Text;
        previousSelectedTile = tile;
    }

    override protected void OnClick(CustomGridMessage obj)
    {
        var clickedPoint = obj.clickedPoint;
        // Clicks do nothing when no letter is chosen or the cell is Used, which covers hidden,
        // locked and hinted cells.
        if (!string.IsNullOrEmpty(currentSelectedLetter) && !Grid[clickedPoint].Used) {
            SoundManager.Instance.PlayButtonClickSound();
            AddLetter(clickedPoint, currentSelectedLetter);
            // The blank stays selected so several cells can be erased in a row, but a real letter
            // must be picked again for each cell.
            if (currentSelectedLetter != " ") {
                currentSelectedLetter = string.Empty;
            }
        }
    }

    /// <summary>
    /// Raises the drag starts event.
    /// </summary>
    /// <param name="obj">Object.</param>
    override protected void OnDragStart(CustomGridMessage obj)
    {
    }

    /// <summary>
    /// Dragging has no effect in this game; letters are placed only by clicks.
    /// </summary>
    protected override void OnDragEnd(CustomGridMessage obj)
    {
    }

    /// <summary>
    /// Starts the hints.
    /// </summary>
    public void StartHints()
    {
        if (!LevelManager.Instance.GamePaused) {
            // Board input stays off until UseHint calls back; its second callback turns input on
            // again.
            isInteractive = false;

            LevelManager.Instance.UseHint(() => HintProvider(), () => isInteractive = true);
        }
    }

    /// <summary>
    /// Hints the provider.
    /// </summary>
    public void HintProvider()
    {
        foreach (var word in LevelManager.Instance.Words) {
            // The first unfinished word, in word-list order, gets the hint.
            if (!wordsCompleted.Contains(word)) {
                var points = GetHint(stringGrid, word, SearchDirection.HorizontalAndVertical, false);
                // The solution letter of the first point from GetHint is placed through AddLetter,
                // so a tray tile is used up. The cell is then locked so later clicks cannot change
                // it.
                AddLetter(points[0], stringGrid[points[0]]);
                MakeGridCellUsed(points[0], stringGrid[points[0]]);
                isInteractive = true;
                LevelManager.Instance.HintUsed();
                Utility.SendAnalytics("HintTaken");
                break;
            }
        }
    }

    /// <summary>
    /// Taps to show target.
    /// </summary>
    public void TapToShowTargets()
    {
        LevelManager.Instance.ShowTargets(LevelManager.Instance.CurrentMapIndex, LevelManager.Instance.CurrentLevel, false, true);
    }
}

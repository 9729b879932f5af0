/*
 * Runs a crossword board. Start builds a panel of letter keys and calls Reset, which loads the
 * solution grid, the clue texts and the clue numbers from LevelManager into stringGrid, cluesGrid
 * and the tiles. A turn takes two taps: a panel tap stores currentSelectedLetter, and a grid tap
 * places that letter through AddLetter. AddLetter asks SubmitBoard for a finished word, and its
 * callback fills currentMoves and currentWordPlayed before calling Submit. Submit checks those
 * cells against the solution, then locks them and counts the word, or blanks them again. Hints,
 * undo and the level 3 tutorial work on the same shared lists.
 */
using System;
using UnityEngine;
using Gamelogic.Grids;
using System.Linq;
using UnityEngine.Events;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Text.RegularExpressions;

public class CrossWord : CustomGridMaker<LetterButtonTile>, ILetterTileButtonListener<LetterButtonTile>
{
    /// <summary>
    /// Letter picked on the panel and waiting for a grid tap; empty means none is picked.
    /// </summary>
    private String currentSelectedLetter = String.Empty;
    public Color cellColor;
    public GameObject letterPanel;
    public LetterButtonTile letterCellPrefab;
    /// <summary>
    /// Panel key tapped last; its Used flag is cleared when another key is picked or its letter is
    /// placed, so it can be pressed again.
    /// </summary>
    private LetterButtonTile previousSelectedTile;
    public Text scoreText;
    public Text clues;
    public GameObject reviewTutorial;

    /// <summary>
    /// Words solved this round; Submit and HintProvider check it to skip words already done.
    /// </summary>
    private List<String> wordsCompleted = new List<String>();
    /// <summary>
    /// Cells of the word last reported by SubmitBoard; Submit reads them and then clears the list.
    /// </summary>
    private List<RectPoint> currentMoves;
    /// <summary>
    /// Cells holding typed letters that are not yet locked; UndoIncorrectMoves blanks them, and
    /// MakeGridCellUsed takes a cell out when it locks.
    /// </summary>
    private List<RectPoint> addedLettersList;

    private String currentWordPlayed = String.Empty;

    /// <summary>
    /// Solution letter of each cell, shaped like Grid and filled by Reset.
    /// </summary>
    private RectGrid<String> stringGrid;
    /// <summary>
    /// For each cell, the clues and words of every word that passes through it.
    /// </summary>
    private RectGrid<ClueData> cluesGrid;
    
    private int wordCount;
    private List<char> letters;

    private void Start()
    {
        // Dimensions is set first, because Reset then walks Grid and builds grids with the same
        // structure.
        this.Dimensions = new VectorPoint(LevelManager.Instance.Dimension.x, LevelManager.Instance.Dimension.y);

        letters = new List<char>();
        // List<char>.Sort compares chars by code, so the space (32) comes before 'A' (65): the 27
        // keys run space, A to Z, and the space is on Letter_0.
        letters.AddRange("ABCDEFGHIJKLMNOPQRSTUVWXYZ ");
        letters.Sort();

        // The layout cell size matches the prefab's rect, so the keys keep their own size in the
        // panel.
        letterPanel.GetComponent<GridLayoutGroup>().cellSize = letterCellPrefab.GetComponent<RectTransform>().rect.size;

        for (int i = 0; i < letters.Count; i++)
        {
            var gridItem = Instantiate(letterCellPrefab);
            gridItem.transform.SetParent(letterPanel.transform, false);
            gridItem.name = "Letter_" + i;
        }

        LevelManager.Instance.StartCountdownToAnimateHint(GameObject.Find("Hint"));

        // Reset comes after the keys exist, since it labels each LetterButtonTile under
        // letterPanel by its index in letters.
        Reset();
    }

    /// <summary>
    /// ShowTutorial runs on the first frame the game is not paused and sets tutorialShown, so it
    /// runs only once until ReviewTutorial clears the flag.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        //check if the tutorial can be shown
        if (!LevelManager.Instance.GamePaused)
        {
            if (!tutorialShown)
            {
                ShowTutorial();
            }
        }
    }

    private int tutorialStep;
    private bool tutorialShown;
    public void ShowTutorial()
    {
        tutorialShown = true;
        // tutorialStep counts the steps: 0 points at the clues, 1 at the grid, 2 at the letter panel,
        // and any later Next ends it.
        tutorialStep = 0;
        // On every other level the call only marks the tutorial as shown.
        if (LevelManager.Instance.CurrentLevel == 3)
        {
            LevelManager.Instance.ShowTutorial(
            (Tutorial tutorial) => // onNext
            {
                if (tutorialStep == 1)
                {
                    tutorial.SetPointer(GameObject.Find("Grid").GetComponent<RectTransform>(), Tutorial.Direction.Bottom);
                    tutorial.text.text = "This is the game grid. Tap here to reveal corresponding clues";
                    tutorialStep++;
                }
                else if (tutorialStep == 0)
                {
                    tutorial.SetPointer(clues.GetComponent<RectTransform>(), Tutorial.Direction.Top);
                    tutorial.text.text = "Access the crossword clues here.";
                    tutorialStep++;
                }
                else if (tutorialStep == 2)
                {
                    tutorial.MoveTutorial(900);
                    tutorial.SetPointer(letterPanel.GetComponent<RectTransform>(), Tutorial.Direction.Top);
                    tutorial.text.text = "Tap a letter here then a tile above.";
                    tutorialStep++;
                }
                else
                {
                    tutorial.EndTutorial();
                    reviewTutorial.SetActive(true);
                }
            },
            (Tutorial tutorial) => // onSkip
            {
                tutorial.EndTutorial();
                reviewTutorial.SetActive(true);
            });
        }
    }

    /// <summary>
    /// Clearing the flag makes the next unpaused Update start the tutorial again at step 0.
    /// </summary>
    public void ReviewTutorial()
    {
        tutorialShown = false;
        reviewTutorial.SetActive(false);
    }

    public void BackButton()
    {
        SoundManager.Instance.PlayButtonClickSound();
        BackButtonManager.Instance.TriggerBackButton();
    }

    /// <summary>
    /// Locks a cell with its final letter. Used turns the cell's button off, and leaving
    /// addedLettersList keeps Undo from erasing it. Points outside the grid are ignored.
    /// </summary>
    private void MakeGridCellUsed(RectPoint point, String text) {
        if (Grid == null || !Grid.Contains(point))
        {
            return;
        }

        Grid[point].Text = text;
        Grid[point].Color = cellColor;
        Grid[point].Used = true;
        if (addedLettersList.Contains(point))
        {
            addedLettersList.Remove(point);
        }
    }

    /// <summary>
    /// Blanks a cell and unlocks it. Removing it from addedLettersList is left to the caller.
    /// </summary>
    private void MakeGridCellUnused(RectPoint point) {
        if (Grid == null || !Grid.Contains(point))
        {
            return;
        }

        Grid[point].Text = String.Empty;
        Grid[point].Color = cellColor;
        Grid[point].Used = false;
    }


    /// <summary>
    /// Erases each letter typed since the last lock. Cells of solved words or hints have already
    /// left the list, so they keep their letters.
    /// </summary>
    public void UndoIncorrectMoves()
    {
        SoundManager.Instance.PlayButtonClickSound();
        foreach (RectPoint point in addedLettersList)
        {
            MakeGridCellUnused(point);
        }

        addedLettersList.Clear();
    }

    /// <summary>
    /// Rebuilds all board state from LevelManager: the solution and clue grids, the cell labels,
    /// the clue numbers and the panel keys. Any letters already on the board are lost.
    /// </summary>
    public void Reset()
    {
        int i = 0;
        wordCount = 0;
        UpdateWordCountText();
        stringGrid = (RectGrid<String>) this.Grid.CloneStructure<String>();
        // Each cell is cleared to null before the loop below copies in its solution letter.
        stringGrid.TransformValues(c => null);

        //generate random clues
        cluesGrid = (RectGrid<ClueData>) this.Grid.CloneStructure<ClueData>();
        cluesGrid.TransformValues(c => new ClueData());

        Dictionary<string, Dictionary<string, string>> clueStrings = new Dictionary<string, Dictionary<string, string>>();

        for (i = 0; i < LevelManager.Instance.Clues.Count; ++i)
        {
            // The split is at the first '.' only, so a clue like "12A. St. Paul" gives "12A" and "
            // St. Paul".
            String[] clueParts = LevelManager.Instance.Clues[i].Split(new Char[] { '.' }, 2);

            // Leading digits go to Numeric and the letters after them go to Alpha: "12A" gives
            // "12" and "A". Either group may match nothing.
            Regex regex = new Regex("(?<Numeric>[0-9]*)(?<Alpha>[a-zA-Z]*)");
            var m = regex.Match(clueParts[0]);
            String alpha = m.Groups["Alpha"].ToString();
            String numeric = m.Groups["Numeric"].ToString();

            // The split removed the dot, so it is added back inside the rich-text colour tag
            // around the label.
            clueParts[0] = "<color=#00A651FF>" + clueParts[0] + ".</color>";

            // clueStrings maps number, then direction letter, to the clue text, as in
            // clueStrings["12"]["A"].
            if(!clueStrings.ContainsKey(numeric))
            {
                clueStrings.Add(numeric, new Dictionary<string, string>());
            }

            string combinedClues = String.Join(" ", clueParts);
            // Keys are stored in upper case, so "1a" and "1A" share one entry; a second clue for the
            // same key is appended on a new line.
            if (clueStrings[numeric].ContainsKey(alpha.ToUpper()))
            {
                clueStrings[numeric][alpha.ToUpper()] += "\n" + combinedClues;
            } else
            {
                clueStrings[numeric].Add(alpha.ToUpper(), combinedClues);
            }
        }

        foreach (var point in this.Grid)
        {
            stringGrid[point] = LevelManager.Instance.Grid[point.X][point.Y].ToString();
            this.Grid[point].NumberText = String.Empty;
            // Grid cells get isInteractive false, so LetterButtonTile.OnClick ignores them; grid
            // taps arrive through OnClick(CustomGridMessage).
            this.Grid[point].isInteractive = false;

            MakeGridCellUnused(point);

            // '-' marks a blocked square. It is hidden and marked Used, so no letter can be placed
            // there.
            if (LevelManager.Instance.Grid[point.X][point.Y] == '-')
            {
                this.Grid[point].Visible = false;
                this.Grid[point].Used = true;
            }
        }

        wordsCompleted.Clear();
        foreach (var pair in LevelManager.Instance.CluePositions)
        {
            // CluePositions maps a clue number to the cell where its word starts.
            RectPoint position = new RectPoint(pair.Value.x, pair.Value.y);
            this.Grid[position].NumberText = pair.Key;
            
            // wordsCompleted is borrowed here so each word is attached to only one numbered start
            // position; it is emptied before the loop and once it ends.
            foreach(string word in LevelManager.Instance.Words)
            {
                if (wordsCompleted.Contains(word))
                {
                    continue;
                }

                // A nonempty result is taken as the cells of a word that starts at this numbered
                // cell.
                var drawPoints = SearchWordSingleDirection(stringGrid, word, position, SearchDirection.HorizontalAndVertical);
                if (drawPoints.Count() > 0)
                {
                    // When the first two cells differ in Y the word takes the "A" clue of its
                    // number, otherwise the "D" clue.
                    bool horizontal = drawPoints[0].Y != drawPoints[1].Y;

                    foreach(var dpoint in drawPoints)
                    {
                        cluesGrid[dpoint].Add(clueStrings[this.Grid[position].NumberText][horizontal ? "A" : "D"], word);

                        // Before any tap, the clue panel shows the clues of clue 1's cells; the
                        // last cell written wins.
                        if (this.Grid[position].NumberText == "1")
                        {
                            clues.text = cluesGrid[dpoint].GetClues();
                        }
                    }

                    wordsCompleted.Add(word);
                }
            }
        }

        // A new list, so the words marked during the lookup do not count as solved.
        wordsCompleted = new List<string>();

        currentMoves = new List<RectPoint>();
        addedLettersList = new List<RectPoint>();
        previousSelectedTile = null;
        currentSelectedLetter = String.Empty;

        // Relabels the keys in the order of letters, and Used false makes each one pressable
        // again.
        i = 0;
        foreach(var tile in letterPanel.GetComponentsInChildren<LetterButtonTile>()) {
            tile.Used = false;
            tile.Text = letters[i++].ToString();
        }
    }

    /// <summary>
    /// Shows the count, passes it to LevelManager, and at 0 or 1 shows the matching icon.
    /// </summary>
    void UpdateWordCountText()
    {
        scoreText.text = wordCount.ToString();
        LevelManager.Instance.UpdateScore(wordCount);
        // The two score icons swap as the count reaches 1, and a Reset back to 0 swaps them back.
        if (wordCount <= 1)
        {
            var images = scoreText.transform.GetComponentsInChildren<Image>();
            images[0].enabled = wordCount == 0;
            images[1].enabled = wordCount == 1;
        }
    }

    /// <summary>
    /// Writes the letter and records the cell once in addedLettersList. A space only blanks the
    /// cell's look and never starts a check; any other letter lets SubmitBoard look for a finished
    /// word, whose callback runs Submit.
    /// </summary>
    public void AddLetter(RectPoint point, String letter)
    {
        Grid[point].Text = letter;
        
        if (addedLettersList.Contains(point) == false)
        {
            addedLettersList.Add(point);
        }

        if (letter != " ")
        {
            SubmitBoard(stringGrid, wordsCompleted, false, SearchDirection.HorizontalAndVertical, false, (string word, List<RectPoint> moves) => {
                currentMoves = moves;
                currentWordPlayed = word;
                Submit();
            });
        }
    }

    /// <summary>
    /// A move is correct only if currentMoves is not empty, every one of its cells matches the
    /// solution, and currentWordPlayed is an unsolved level word. For example, "CAT" on matching
    /// cells locks them and raises wordCount from 0 to 1. If any check fails, the unlocked cells
    /// are blanked.
    /// </summary>
    public void Submit()
    {
        bool correctMove = currentMoves.Count != 0;
        foreach(var move in currentMoves)
        {
            if (LevelManager.Instance.Grid[move.X][move.Y].ToString() != Grid[move].Text)
            {
                correctMove = false;
                break;
            }
        }

        if (correctMove)
        {
            // Reset here so it ends true only when an unsolved word in the level list matches.
            correctMove = false;

            foreach (var str in LevelManager.Instance.Words)
            {
                if (str == currentWordPlayed && wordsCompleted.Contains(str) == false)
                {
                    foreach (var move in currentMoves)
                    {
                        MakeGridCellUsed(move, Grid[move].Text);
                    }

                    // Marking the word solved at once means a repeat of it later in Words is not
                    // counted twice.
                    wordsCompleted.Add(str);
                    wordCount += 1;

                    SoundManager.Instance.PlayCorrectActionSound();
                    UpdateWordCountText();

                    currentMoves.Clear();
                    correctMove = true;
                }
            }
        }

        if (correctMove == false)
        {
            foreach (var move in currentMoves)
            {
                // Cells locked by a finished word or a hint keep their letter.
                if (Grid[move].Used == false)
                {
                    MakeGridCellUnused(move);
                }
            }
        }

        currentMoves.Clear();
    }

    /// <summary>
    /// The key already set its own Used before calling here, so it shows as pressed; the key picked
    /// before is released. Tapping the same key twice leaves it pressed.
    /// </summary>
    public void OnClick(LetterButtonTile tile)
    {
        SoundManager.Instance.PlayButtonClickSound();
        if (previousSelectedTile != tile && previousSelectedTile != null)
        {
            previousSelectedTile.Used = false;
        }

        currentSelectedLetter = tile.Text;
        previousSelectedTile = tile;
    }

    /// <summary>
    /// Last cell tapped; HintProvider prefers a word passing through it.
    /// </summary>
    RectPoint lastSelectedGridPoint;

    protected override void OnClick(CustomGridMessage obj) {
        lastSelectedGridPoint = obj.clickedPoint;

        if (Grid[lastSelectedGridPoint].isActiveAndEnabled)
        {
            SoundManager.Instance.PlayButtonClickSound();
        }

        // Shows the tapped cell's clues, or keeps the current text when the cell has none.
        clues.text = cluesGrid[lastSelectedGridPoint].GetClues() != String.Empty ? cluesGrid[lastSelectedGridPoint].GetClues() : clues.text;

        if (String.IsNullOrEmpty(currentSelectedLetter) == false && Grid[lastSelectedGridPoint].Used == false) {
            AddLetter(lastSelectedGridPoint, currentSelectedLetter);
            // A space stays picked, so it can blank several cells in a row; any other letter must
            // be picked again for each cell.
            if (currentSelectedLetter != " ")
            {
                previousSelectedTile.Used = false;
                currentSelectedLetter = String.Empty;
            }
        }
    }
        
    /// <summary>
    /// Drags are ignored; the board only reacts to taps.
    /// </summary>
    protected override void OnDragStart(CustomGridMessage obj) {}

    protected override void OnDragEnd(CustomGridMessage obj){}

    #region LetterTile

    /// <summary>
    /// Gives the listener interface the Unity object's name.
    /// </summary>
    string ILetterTileButtonListener<LetterButtonTile>.name
    {
        get { return name; }
    }

    #endregion


    /// <summary>
    /// Input is turned off while LevelManager runs the hint; its callback turns it back on, and
    /// HintProvider does too.
    /// </summary>
    public void StartHints()
    {
        if (!LevelManager.Instance.GamePaused)
        {
            isInteractive = false;
            LevelManager.Instance.UseHint(HintProvider, () => { isInteractive = true; });
        }
    }

    /// <summary>
    /// Two parallel lists: the clue at index i belongs to the word at index i. A cell where two
    /// words cross holds two entries.
    /// </summary>
    class ClueData
    {
        List<String> clues;
        List<String> words;

        public ClueData() {
            clues = new List<String>();
            words = new List<string>();
        }

        public void Add(String clue, String word) {
            clues.Add(clue);
            words.Add(word);
        }

        /// <summary>
        /// One clue per line; an empty string when the cell has none, which the grid tap checks
        /// for.
        /// </summary>
        public String GetClues() {
            return String.Join("\n", clues.ToArray());
        }

        public List<string> GetWords()
        {
            // Returns the stored list itself.
            return words;
        }
    }

    /// <summary>
    /// Picks the first unsolved word through the last tapped cell, or else the first unsolved word
    /// of the level. The first cell from GetHint gets its solution letter and is locked. Since
    /// AddLetter runs first, the hint letter can complete a word and score it.
    /// </summary>
    public void HintProvider()
    {
        List<String> wordList = cluesGrid[lastSelectedGridPoint].GetWords();
        String selectedWord = null;

        foreach (var word in wordList)
        {
            if (wordsCompleted.Contains(word) == false)
            {
                selectedWord = word;
                break;
            }
        }

        if (selectedWord == null)
        {
            foreach (var word in LevelManager.Instance.Words)
            {
                if (wordsCompleted.Contains(word) == false)
                {
                    selectedWord = word;
                    break;
                }
            }
        }

        if (selectedWord != null)
        {
            //Hint
            List<RectPoint> points = GetHint(stringGrid, selectedWord, SearchDirection.HorizontalAndVertical, false);

            RectPoint hintPoint = points[0];

            AddLetter(hintPoint, stringGrid[hintPoint]);
            // Locking after AddLetter takes the cell back out of addedLettersList, so Undo keeps
            // the hint letter.
            MakeGridCellUsed(hintPoint, stringGrid[hintPoint]);

            isInteractive = true;

            LevelManager.Instance.HintUsed();
            Utility.SendAnalytics("HintTaken");
        }
    }

    public void TapToShowTargets()
    {
        LevelManager.Instance.ShowTargets(LevelManager.Instance.CurrentMapIndex, LevelManager.Instance.CurrentLevel, false, true);
    }
}

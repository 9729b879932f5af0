/*
 * Runs the letter-grid word search for a level: CustomGridMaker supplies the grid of
 * LetterTextTile cells, and stringGrid keeps each cell's letter from LevelManager.Grid. Drag
 * events build an ordered chain of adjacent cells in selectedPoints while DrawLine traces it. On
 * release, the spelled word is checked against LevelManager.Words, each new match is counted once,
 * and other words of two or more letters go to CheckExtraWord. Hints run as a small state machine
 * over currentHintWord and currentHintStatus. Reset must run, as Start does, before any input
 * arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gamelogic.Grids;
using Gamelogic.Words;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class WordMaker : CustomGridMaker<LetterTextTile>
{
    public Text scoreText;
    public Text wordListText;
    public Text newWordText;
    public GameObject reviewTutorial;

    /// <summary>
    /// Letters per cell, kept separately from the tile text; a "-" marks a hidden cell.
    /// </summary>
    private RectGrid<string> stringGrid;
    /// <summary>
    /// Ordered from the first cell dragged to the latest, so reading it front to back spells the
    /// word.
    /// </summary>
    private LinkedList<RectPoint> selectedPoints;
    private int wordCount;
    private List<string> validWordsList;
    private List<string> wordsCompleted;
    private DrawLine drawLine;
    private LetterTextTile currentCell;
    private string currentHintWord;
    /// <summary>
    /// 0 means no active hint, 1 means a word is chosen, and 2 means its first letter has been
    /// marked.
    /// </summary>
    private int currentHintStatus;
    private List<RectPoint> currentHintPointList;
    public Color textColor = Color.white;
    public Color hintColor = Color.blue;
    public Color wordFoundColor = Color.black;

    private int tutorialStep;
    private bool tutorialShown;

    GameObject animatingChar;

    // Use this for initialization
    void Start()
    {
        // Reset uses drawLine, so it is fetched before Reset is called.
        drawLine = transform.GetComponent<DrawLine>();
        Dimensions = new VectorPoint(Singleton<LevelManager>.Instance.Dimension.x, Singleton<LevelManager>.Instance.Dimension.y);
        Singleton<LevelManager>.Instance.StartCountdownToAnimateHint(GameObject.Find("Hint"));
        Reset();
    }

    protected override void Update()
    {
        base.Update();

        // tutorialShown turns true inside ShowTutorial, so this fires once per unpause, until
        // ReviewTutorial clears the flag.
        if (!Singleton<LevelManager>.Instance.GamePaused && !tutorialShown)
        {
            ShowTutorial();
        }
    }

    public void ShowTutorial()
    {
        tutorialShown = true;
        tutorialStep = 0;
        // Only level 2 has a tutorial; on other levels the flag is still set, so nothing repeats.
        if (Singleton<LevelManager>.Instance.CurrentLevel == 2)
        {
            // The first callback runs once per step: step 0 points at newWordText, step 1 at the
            // grid panel, and the next call ends the tutorial. The second callback ends it the
            // same way as the final step.
            Singleton<LevelManager>.Instance.ShowTutorial(delegate(Tutorial tutorial)
            {
                if (tutorialStep == 0)
                {
                    tutorial.SetPointer(newWordText.GetComponent<RectTransform>(), Tutorial.Direction.Bottom);
                    tutorial.text.text = "The last word you have found.";
                    ++tutorialStep;
                }
                else if (tutorialStep == 1)
                {
                    tutorial.SetPointer(GameObject.Find("GridPanel").GetComponent<RectTransform>(), Tutorial.Direction.Top);
                    tutorial.text.text = "Swipe on these letters to create words.";
                    ++tutorialStep;
                }
                else
                {
                    tutorial.EndTutorial();
                    reviewTutorial.SetActive(true);
                }
            },
            delegate(Tutorial tutorial)
            {
                tutorial.EndTutorial();
                reviewTutorial.SetActive(true);
            });
        }
    }

    public void ReviewTutorial()
    {
        // Clearing the flag makes Update replay the tutorial on the next unpaused frame.
        tutorialShown = false;
        reviewTutorial.SetActive(false);
    }

    public void BackButton()
    {
        Singleton<SoundManager>.Instance.PlayButtonClickSound();
        Singleton<BackButtonManager>.Instance.TriggerBackButton();
    }

    public void Reset()
    {
        selectedPoints = new LinkedList<RectPoint>();
        wordCount = 0;
        UpdateWordCountText();

        // A fresh string grid with the same shape as Grid, emptied so that only the loop below
        // fills it.
        stringGrid = (RectGrid<string>)Grid.CloneStructure<string>();

        // Reset all values to null
        stringGrid.TransformValues(delegate (string c)
        {
            return null;
        }
        );

        wordsCompleted = new List<string>();
        validWordsList = Singleton<LevelManager>.Instance.Words;
        wordListText.text = string.Empty;

        if (Singleton<LevelManager>.Instance.ProLevel)
        {
            wordListText.gameObject.SetActive(false);
        }

        UpdateValidWordsText();
        foreach (RectPoint p in Grid)
        {
            // Letters come from LevelManager.Grid indexed [x][y]. A "-" cell shows a blank and is
            // hidden, which OnClick and OnDragStart then ignore.
            stringGrid[p] = Singleton<LevelManager>.Instance.Grid[p.X][p.Y].ToString();
            
            Grid[p].Text = stringGrid[p];

            string currentChar = stringGrid[p];
            Grid[p].Text = currentChar != "-" ? currentChar : " ";
            if (currentChar == "-")
            {
                Grid[p].Visible = false;
            }

            Grid[p].Color = textColor;
        }

        // reset drawLine
        drawLine.RemoveAllLines();

        // The line width is 90% of the first cell's width, so a 100-unit cell gives a 90-unit
        // line.
        float sizeDelta = Grid[Grid.First()].SizeDelta.x;
        drawLine.LineWidth = (sizeDelta / 100) * 90f;
    }

    /// <summary>
    /// Input stays blocked until LevelManager runs the completion callback or HintProvider
    /// re-enables it.
    /// </summary>
    public void StartHints()
    {
        if (!Singleton<LevelManager>.Instance.GamePaused)
        {
            isInteractive = false;
            Singleton<LevelManager>.Instance.UseHint(HintProvider, () => { isInteractive = true; });
        }
    }

    /// <summary>
    /// Waits a second so the hint line stays visible briefly before it is removed by name.
    /// </summary>
    System.Collections.IEnumerator RemoveHintLine(string lineToRemove)
    {
        yield return new WaitForSeconds(1f);
        drawLine.RemoveLine(lineToRemove);
    }

    /// <summary>
    /// The first call picks the first uncompleted word in LevelManager order. On a pro level, that
    /// call only reveals the word and stops at status 1. Otherwise, it recurses straight into
    /// status 1, which colours and pulses the first letter. The next call, at status 2, draws the
    /// whole word, selects it and submits it. Each branch that finishes reports HintUsed and
    /// analytics once.
    /// </summary>
    public void HintProvider()
    {
        if (currentHintWord != null && currentHintStatus != 0)
        {
            if (!wordsCompleted.Contains(currentHintWord) && currentHintStatus == 1)
            {
                currentHintPointList = SearchWordMultiDirection(stringGrid, currentHintWord, SearchDirection.HorizontalAndVertical);

                // The first point is put into the selection only so ChangeSelectedCellsTextColor
                // can colour it, then removed again.
                selectedPoints.AddFirst(currentHintPointList[0]);

                ChangeSelectedCellsTextColor(hintColor);

                selectedPoints.Clear();

                currentHintStatus = 2;

                animatingChar = Grid[currentHintPointList[0]].gameObject;
                AnimationsHelper.ZoomInZoomOut(animatingChar);
            }
            else if (!wordsCompleted.Contains(currentHintWord) && currentHintStatus == 2)
            {
                if (currentHintPointList.Count > 0)
                {
                    // The drawn path and selectedPoints follow the search result's order, so
                    // Submit spells the word correctly.
                    drawLine.StartLine(Grid[currentHintPointList.First()].LocalPosition);
                    foreach (RectPoint p in currentHintPointList)
                    {
                        drawLine.AddPoint(Grid[p].LocalPosition, true);
                        selectedPoints.AddLast(p);
                    }
                    drawLine.EndLine(Grid[currentHintPointList.Last()].LocalPosition, currentHintWord);
                    Singleton<LevelManager>.Instance.StartCoroutine(RemoveHintLine(currentHintWord));
                    // Submit sees this as the hint word, stops the pulse and resets the hint
                    // state.
                    Submit();
                }

                currentHintStatus = 0;
            }
        }
        else
        {
            foreach (string word in Singleton<LevelManager>.Instance.Words)
            {
                if (!wordsCompleted.Contains(word))
                {
                    currentHintWord = word;

                    if (Singleton<LevelManager>.Instance.ProLevel)
                    {
                        // Pro levels hide the word list, so the hint word is shown in that text
                        // instead, and the player must ask again to reach status 1.
                        wordListText.gameObject.SetActive(true);
                        wordListText.text = currentHintWord;
                        currentHintStatus = 1;
                    }
                    else
                    {
                        currentHintStatus = 1;
                        // The return skips the tail below, because the recursive call has already
                        // re-enabled input and reported the hint.
                        HintProvider();
                        return;
                    }
                    break;
                }
            }
        }

        isInteractive = true;

        Singleton<LevelManager>.Instance.HintUsed();

        Utility.SendAnalytics("HintTaken");
    }

    public void RefreshHintProvider()
    {
        // Called once the hinted word is found; it also turns the current selection back to the
        // normal text colour.
        animatingChar = null;
        currentHintStatus = 0;
        ChangeSelectedCellsTextColor(textColor);
        if (currentHintPointList != null)
            currentHintPointList.Clear();
        currentHintWord = null;
        if (Singleton<LevelManager>.Instance.ProLevel)
        {
            wordListText.text = null;
        }
    }

    protected override void OnClick(CustomGridMessage obj)
    {
        // Ignored unless exactly one finger is down.
        if (Input.touchCount == 1)
        {
            RectPoint clickedPoint = obj.clickedPoint;
            ChangeSelectedCellsTextColor(textColor);

            if (Grid.Contains(obj.clickedPoint) && !Grid[obj.clickedPoint].Visible)
            {
                return;
            }

            // A cell is appended only when it neighbours the last selected cell. It is drawn at
            // currentCell's position, which OnDragStart sets before calling here.
            if (selectedPoints.Any() && Grid.GetNeighbors(selectedPoints.Last.Value).Contains(clickedPoint))
            {
                if (!selectedPoints.Contains(clickedPoint))
                {
                    selectedPoints.AddLast(clickedPoint);
                    drawLine.AddPoint(currentCell.LocalPosition, true);
                }
                else if (clickedPoint == selectedPoints.ElementAt(selectedPoints.Count - 2))
                {
                    // Moving back onto the second-to-last cell undoes one step, and the line is
                    // redrawn from scratch through the remaining cells.
                    selectedPoints.RemoveLast();
                    drawLine.StartLine(Grid[selectedPoints.First.Value].LocalPosition);
                    foreach (RectPoint p in selectedPoints)
                    {
                        drawLine.AddPoint(Grid[p].LocalPosition, true);
                    }
                }
            }

            ChangeSelectedCellsTextColor(wordFoundColor);

            // Shows the letters selected so far, read from stringGrid in selection order.
            newWordText.text = new Word(from p in selectedPoints select stringGrid[p]).ToString();
        }
    }

    protected override void OnDragStart(CustomGridMessage obj)
    {
        // Acts only when the pointer enters a different, visible cell. When no drag is in
        // progress, the selection restarts at this cell.
        if (currentCell != Grid[obj.clickedPoint] && Grid[obj.clickedPoint].Visible)
        {
            currentCell = Grid[obj.clickedPoint];
            OnClick(obj);

            if (!drawLine.IsDragging)
            {
                selectedPoints.Clear();
                selectedPoints.AddFirst(obj.clickedPoint);

                drawLine.StartLine(currentCell.LocalPosition);
            }
        }
    }

    protected override void OnDragEnd(CustomGridMessage obj)
    {
        // The selection is replaced with what GetCellsInRange returns for it before the word is
        // submitted.
        List<RectPoint> newRange = GetCellsInRange(selectedPoints);

        selectedPoints.Clear();
        newRange.ForEach(delegate (RectPoint point)
        {
            selectedPoints.AddLast(point);
        });

        ChangeSelectedCellsTextColor(wordFoundColor);

        OnClick(obj);

        Submit();
    }

    public void Submit()
    {
        // The word is read from the tiles' Text, not from stringGrid.
        Word potentialWord = new Word(from p in selectedPoints select Grid[p].Text);

        Singleton<SoundManager>.Instance.PlayButtonClickSound();

        ChangeSelectedCellsTextColor(textColor);

        bool isValidWord = Singleton<LevelManager>.Instance.Words.Contains(potentialWord);
        // A word already in wordsCompleted does nothing more, so each word scores once.
        if (isValidWord && !wordsCompleted.Contains(potentialWord))
        {
            if (currentHintWord != null && (string)potentialWord == currentHintWord)
            {
                AnimationsHelper.StopAnimation(animatingChar);
                RefreshHintProvider();
            }

            wordsCompleted.Add(potentialWord);
            wordCount++;

            UpdateValidWordsText(potentialWord);
            Singleton<SoundManager>.Instance.PlayCorrectActionSound();
            UpdateWordCountText();
        }

        // Non-list words of two or more letters go to CheckExtraWord, along with the parent of the
        // last selected cell.
        if(!isValidWord && potentialWord.Length >= 2)
        {
            Singleton<LevelManager>.Instance.CheckExtraWord(potentialWord, Grid[selectedPoints.LastOrDefault()].gameObject.transform.parent.gameObject);
        }

        // The line, selection and preview text are always cleared, whatever the outcome.
        drawLine.ClearLine();
        selectedPoints.Clear();

        newWordText.text = string.Empty;
    }

    private void ChangeSelectedCellsTextColor(Color color)
    {
        foreach (RectPoint p in selectedPoints)
        {
            Grid[p].Color = color;
        }
    }

    private void UpdateValidWordsText(string word = null)
    {
        if (word != null)
        {
            // Wraps the found word in a rich-text colour tag within the list. Submit's
            // wordsCompleted check keeps a word from being wrapped twice.
            this.validWordsList[this.validWordsList.IndexOf(word)] = "<color=#875A00AA>" + word + "</color>";
        }
        // Pro levels keep the list hidden, so the text isn't rebuilt there.
        if (!Singleton<LevelManager>.Instance.ProLevel)
        {
            this.wordListText.text = string.Join(", ", this.validWordsList.ToArray());
        }
    }

    private void UpdateWordCountText()
    {
        scoreText.text = wordCount.ToString();
        Singleton<LevelManager>.Instance.UpdateScore(wordCount);

        // The first two child images are toggled: 0 words shows only image 0, and 1 word shows
        // only image 1. From 2 words on, they are left as they are.
        if (wordCount <= 1)
        {
            Image[] starsSprites = scoreText.transform.GetComponentsInChildren<Image>();
            starsSprites[0].enabled = wordCount == 0;
            starsSprites[1].enabled = wordCount == 1;
        }
    }

    public void TapToShowTargets()
    {
        Singleton<LevelManager>.Instance.ShowTargets(Singleton<LevelManager>.Instance.CurrentMapIndex, Singleton<LevelManager>.Instance.CurrentLevel, false, true);
    }
}

using System.Linq;
using UnityEngine;

/// <summary>
/// Word finder: checking the selected cells against the level's words.
/// </summary>
public partial class WordFinder {

    /// <summary>
    /// A level word not found yet, read forwards or backwards along the selection, is counted,
    /// marked in the list and coloured, and keeps its line; anything else is cleared. The selection
    /// is emptied either way.
    /// </summary>
    public void Submit()
    {
        string word = SelectedWord();
        if (word != null) {
            if (word == currentHintWord) {
                if (animatingChar != null) {
                    AnimationsHelper.StopAnimation(animatingChar);
                }
                RefreshHintProvider();
            }

            wordsCompleted.Add(word);
            wordCount++;
            UpdateValidWordsText(word);
            ChangeSelectedCellsTextColor(wordFoundColor);

            // Taps and hints select without drawing, so their line is drawn here.
            if (!drawLine.IsDragging) {
                drawLine.StartLine(Grid[selectedPoints.First.Value].LocalPosition);
            }
            drawLine.EndLine(Grid[selectedPoints.Last.Value].LocalPosition, word);

            SoundManager.Instance.PlayCorrectActionSound();
            UpdateWordCountText();
        }
        else {
            ChangeSelectedCellsTextColor(textColor);
            drawLine.ClearLine();
            SoundManager.Instance.PlayWrongActionSound();
        }
        selectedPoints.Clear();
    }

    private void ChangeSelectedCellsTextColor(Color color)
    {
        foreach (var p in selectedPoints) {
            Grid[p].Color = color;
        }
    }

    /// <summary>
    /// The level word not found yet that the selection spells forwards, else backwards; or null.
    /// </summary>
    private string SelectedWord()
    {
        var letters = selectedPoints.Select(p => stringGrid[p]).ToList();
        var forwards = string.Concat(letters.ToArray());
        letters.Reverse();
        var backwards = string.Concat(letters.ToArray());

        foreach (var word in new[] { forwards, backwards }) {
            if (LevelManager.Instance.Words.Contains(word) && !wordsCompleted.Contains(word)) {
                return word;
            }
        }
        return null;
    }
}

/*
 * A button tile used both for crossword cells and for the letter panel keys. The Used, Text and
 * NumberText setters each pick one of four sprites, based on whether the text is a space and
 * whether the tile is used. Used also turns the Button on or off. The child label texts are found
 * by name on first use and cached. A tap locks the tile and then calls each
 * ILetterTileButtonListener in the scene.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using Gamelogic.Grids;
using Gamelogic.Extensions;

public class LetterButtonTile : TileCell
{
    #region Public Members

    public Sprite offSprite;
    public Sprite usedOffSprite;
    public Sprite onSprite;
    public Sprite usedOnSprite;
    /// <summary>
    /// When false, OnClick ignores taps.
    /// </summary>
    public bool isInteractive = true;

    #endregion

    #region Fields

    private bool used;
    /// <summary>
    /// Starts false but is not applied; the GameObject's active state changes only when Visible is
    /// set.
    /// </summary>
    private bool visible = false;

    #endregion

    #region Properties

    public bool Visible
    {
        get
        {
            return visible;
        }

        set
        {
            visible = value;
            this.gameObject.SetActive(visible);
        }
    }

    /// <summary>
    /// A used tile also has its Button turned off, so it cannot be pressed until Used is cleared.
    /// </summary>
    public bool Used
    {
        get
        { 
            return used;
        }
        set
        {
            used = value;
            __UpdatePresentation(true);
            Button.interactable = !used;
        }
    }

    public string Text
    {
        get
        {
            return Letter.text;
        }
        set
        {
            Letter.text = value;
            __UpdatePresentation(true);
        }
    }

    public string NumberText
    {
        get
        {
            return Number.text;
        }
        set
        {
            Number.text = value;
            __UpdatePresentation(true);
        }
    }

    IEnumerable<ILetterTileButtonListener<LetterButtonTile>> Listeners
    {
        get
        {
            // Looked up on first read and cached, so listeners created later are not added.
            return listeners ?? (listeners = FindObjectsOfInterface<ILetterTileButtonListener<LetterButtonTile>>());
        }
    }

    private Button Button
    {
        get
        {
            if (button == null)
            {
                button = GetComponent<Button>();
            }

            return button;
        }
    }

    private Image Image
    {
        get
        {
            if (image == null)
            {
                image = GetComponent<Image>();
            }

            return image;
        }
    }

    /// <summary>
    /// Child named "Text" under the button, cached after the first lookup; null if there is no such
    /// child.
    /// </summary>
    private Text Letter
    {
        get
        {
            if (letter == null)
            {
                foreach (Transform child in Button.transform)
                {
                    if (child.name == "Text")
                    {
                        letter = child.GetComponent<Text>();
                        break;
                    }
                }
            }

            return letter;
        }
    }

    /// <summary>
    /// Child named "NumberText", found and cached the same way as Letter.
    /// </summary>
    private Text Number
    {
        get
        {
            if (numberText == null)
            {
                foreach (Transform child in Button.transform)
                {
                    if (child.name == "NumberText")
                    {
                        numberText = child.GetComponent<Text>();
                        break;
                    }
                }
            }

            return numberText;
        }
    }

    #endregion

    #region Private Members

    private Button button;
    private Image image;
    private Text letter;
    private Text numberText;

    #endregion

    #region Public Members

    public void OnClick()
    {
        if (isInteractive == false || Used == true)
        {
            return;
        }

        Used = true;
        // Every listener found is notified.
        foreach (var listener in Listeners)
        {
            listener.OnClick(this);
        }
    }

    #endregion

    #region Private Members

    /// <summary>
    /// List of listeners that need to be notified of button clicks
    /// </summary>
    private List<ILetterTileButtonListener<LetterButtonTile>> listeners;

    #endregion

    #region TileCell Overrides

    /// <summary>
    /// The colour is only stored; __UpdatePresentation reads just the text and the used flag.
    /// </summary>
    public override UnityEngine.Color Color
    {
        get
        {
            return color;
        }

        set
        {
            color = value;
        }
    }

    private UnityEngine.Color color;

    public override Vector2 Dimensions
    {
        get
        {
            return this.GetComponent<Image>().rectTransform.sizeDelta;
        }
    }

    /// <summary>
    /// For example, text " " and used gives usedOffSprite, and text "A" not used gives onSprite.
    /// </summary>
    public override void __UpdatePresentation(bool forceUpdate)
    {
        Image.sprite = (Text == " " ? (used ? usedOffSprite : offSprite) : (used ? usedOnSprite : onSprite));
    }

    /// <summary>
    /// Rotation has no effect on these tiles.
    /// </summary>
    public override void SetAngle(float angle)
    {
    }

    public override void AddAngle(float angle)
    {
    }

    #endregion
}

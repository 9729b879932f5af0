/*
 * Adds to the library's text cell a Visible flag that turns its GameObject on or off, plus reads
 * of its RectTransform size and local position.
 */
using UnityEngine;

public class LetterTextTile : Gamelogic.Grids.UITextCell
{
    private bool visible = true;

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

    public Vector2 SizeDelta
    {
        get
        {
            return transform.GetComponent<RectTransform>().sizeDelta;
        }
    }

    public Vector3 LocalPosition
    {
        get
        {
            return transform.GetComponent<RectTransform>().localPosition;
        }
    }

}

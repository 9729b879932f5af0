using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The tutorial overlay: a text panel with Next and Skip buttons, and a pointer placed beside the
/// element being explained.
/// </summary>
public class Tutorial : MonoBehaviour {
    public Button next;
    public Button skip;
    public Text text;
    public RectTransform pointer;
    public RectTransform panel;

    /// <summary>
    /// The side of the target on which the pointer goes.
    /// </summary>
    public enum Direction {
        Top,
        Bottom,
        Right,
        BottomRight
    }

    /// <summary>
    /// Puts the pointer just outside the target, on the given side.
    /// </summary>
    public void SetPointer(RectTransform target, Direction dir) {
        float x = (target.rect.width + pointer.rect.width) / 2;
        float y = (target.rect.height + pointer.rect.height) / 2;
        Vector3 offset;
        switch (dir) {
            case Direction.Top:
                offset = new Vector3(0, y, 0);
                break;
            case Direction.Bottom:
                offset = new Vector3(0, -y, 0);
                break;
            case Direction.Right:
                offset = new Vector3(x, 0, 0);
                break;
            default:
                offset = new Vector3(x, -y, 0);
                break;
        }
        pointer.position = target.position + offset;
    }

    /// <summary>
    /// Moves the text panel up or down to y, out of the way of what the pointer shows.
    /// </summary>
    public void MoveTutorial(float y) {
        panel.anchoredPosition = new Vector2(panel.anchoredPosition.x, y);
    }

    public void EndTutorial() {
        Destroy(gameObject);
    }
}

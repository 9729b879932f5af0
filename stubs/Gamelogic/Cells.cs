// Stands in for Gamelogic Grids' cells: the tile base and the UI text (and image) cells.
using Gamelogic.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Gamelogic.Grids
{
    public abstract class TileCell : GLMonoBehaviour
    {
        public abstract Color Color { get; set; }

        // The cell's size, used to space the grid.
        public abstract Vector2 Dimensions { get; }

        public abstract void __UpdatePresentation(bool forceUpdate);

        public abstract void SetAngle(float angle);

        public abstract void AddAngle(float angle);
    }

    // A cell showing a letter in a child UI Text; Color is the text's colour.
    public class UITextCell : TileCell
    {
        private Text textComponent;

        private Text TextComponent
        {
            get { return textComponent ?? (textComponent = GetComponentInChildren<Text>()); }
        }

        public string Text
        {
            get { return TextComponent.text; }
            set { TextComponent.text = value; }
        }

        public override Color Color
        {
            get { return TextComponent.color; }
            set { TextComponent.color = value; }
        }

        public override Vector2 Dimensions
        {
            get { return GetComponent<RectTransform>().sizeDelta; }
        }

        // Text and colour show as soon as they are set.
        public override void __UpdatePresentation(bool forceUpdate)
        {
        }

        // Turns the cell about the screen's normal.
        public override void SetAngle(float angle)
        {
            transform.localEulerAngles = new Vector3(0, 0, angle);
        }

        public override void AddAngle(float angle)
        {
            SetAngle(transform.localEulerAngles.z + angle);
        }
    }

    // A text cell on an image background.
    public class UIImageTextCell : UITextCell
    {
        private Image image;

        public Image Image
        {
            get { return image ?? (image = GetComponentInChildren<Image>()); }
        }
    }
}

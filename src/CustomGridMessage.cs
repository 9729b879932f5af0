/*
 * Carries a grid tap to its handlers: the key pressed and the cell that was tapped.
 */
using Gamelogic.Grids;
using UnityEngine;

public class CustomGridMessage
{
    public KeyCode key;
    public RectPoint clickedPoint;

    public CustomGridMessage(KeyCode key, RectPoint clickedPoint) {
        this.key = key;
        this.clickedPoint = clickedPoint;
    }
}

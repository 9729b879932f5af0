// Stands in for a UI line renderer (UILineRenderer): a UI Graphic that keeps the line it would draw.
using System;
using UnityEngine;
using UnityEngine.UI;

public class UILineRenderer : MaskableGraphic {
    public enum JoinType { Bevel, Miter }

    public Texture texture;
    public float lineThickness = 2f;
    public bool lineCaps;
    public JoinType lineJoins = JoinType.Bevel;
    public bool lineList;
    [SerializeField] private Vector2[] points = new Vector2[0];

    // The line's points, as drawn.
    public Vector2[] Points { get { return points; } }

    public int numPositions {
        get { return points.Length; }
        set { Array.Resize(ref points, value); }
    }

    public void SetPosition(int index, Vector3 position) {
        points[index] = position;
    }
}

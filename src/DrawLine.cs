/*
 * Draws finger or mouse lines on a UI container with one reusable temporary UILineRenderer.
 * StartLine clears it and sets the first point, Update follows the pointer while dragging, and
 * EndLine renames the finished line so it stays, then clones it into a fresh temporary line.
 * Finished lines are found again by name for RemoveLine.
 */
using System.Collections.Generic;
using UnityEngine;

public class DrawLine : MonoBehaviour {
	public Texture lineTexture;
	public GameObject container;
	private string tempLineName = "TempLine";
	private GameObject lineObject;
	private UILineRenderer line;
	private bool isDragging;
	private bool multiPoints;
	private float lineWidth = 50f;
	private List<Vector3> pointsList = new List<Vector3>();
	private bool lineCaps = true;
	private RectTransform rectTransform;
	private bool lineList;

	void Awake() {
		// Awake must run before any property setter or LineColor is used, since those touch line,
		// which InitTempLine creates here.
		container.transform.SetParent(transform, false);
		isDragging = multiPoints = false;
		rectTransform = container.GetComponent<RectTransform>();
		InitTempLine();
	}

	public float LineWidth {
		get {
			return lineWidth;
		}
		set {
			lineWidth = value;
			// Changing the width wipes the line in progress, and ClearLine applies the new width
			// to the temporary line.
			ClearLine();
		}
	}

	public bool IsDragging {
		get {
			return isDragging;
		}
	}

	public bool LineCaps {
		get {
			return lineCaps;
		}
		set {
			lineCaps = line.lineCaps = value;
		}
	}

	public bool LineList {
		get {
			return lineList;
		}
		set {
			lineList = line.lineList = value;
		}
	}

	public Color LineColor {
		get {
			return line.color;
		}
	}

	void InitTempLine() {
		if (lineObject == null) {
			lineObject = new GameObject();
			lineObject.AddComponent<RectTransform>().sizeDelta = Vector2.zero;
			line = lineObject.AddComponent<UILineRenderer>();
			line.texture = lineTexture;
		} else {
			// After the first call the finished line is cloned, so the new temporary line starts
			// from its settings, and ClearLine below resets its points and colour.
			lineObject = Instantiate(lineObject);
			line = lineObject.GetComponent<UILineRenderer>();
			line.enabled = true;
		}
		lineObject.transform.SetParent(container.transform, false);
		lineObject.name = tempLineName;
		ClearLine();
	}

	void Draw() {
		line.numPositions = pointsList.Count;
		// Only the last position is written, because earlier positions were set by earlier calls.
		line.SetPosition(pointsList.Count - 1, pointsList[pointsList.Count - 1]);
	}

	public void AddPoint(Vector3 point, bool forced) {
		if (forced) {
			// A forced point switches to multi-point mode, where each new point is appended and
			// Update stops following the pointer; without forced the call does nothing.
			multiPoints = true;
			AddPoint(point);
		}
	}

	bool AddPoint(Vector3 point) {
		point.z = 0;
		// An identical point is ignored and returns false.
		if (!pointsList.Contains(point)) {
			if (pointsList.Count > 1 && !multiPoints) {
				// In drag mode the second point keeps moving: start (0,0) then pointer (10,0)
				// gives [(0,0),(10,0)], and pointer (20,0) then gives [(0,0),(20,0)].
				pointsList[pointsList.Count - 1] = point;
			} else {
				pointsList.Add(point);
			}
			Draw();
			return true;
		}
		return false;
	}

	public void StartLine(Vector3 startPoint)
	{
		ClearLine();

		AddPoint(startPoint);
		isDragging = true;
	}

	public void EndLine(Vector3 endPoint, string lineName) {
		AddPoint(endPoint);
		isDragging = false;

		lineObject.name = lineName;
		InitTempLine();
	}

	public void ClearLine() {
		// The object is turned off while its settings are reset and turned back on at the end, and
		// each cleared line gets a random colour from Utility.DefaultColors.
		lineObject.SetActive(false);
		line.numPositions = 0;
		line.lineThickness = LineWidth;
		line.lineCaps = LineCaps;
		line.lineJoins = UILineRenderer.JoinType.Bevel;
		line.lineList = LineList;
		line.color = Utility.DefaultColors[Random.Range(0, Utility.DefaultColors.Length)];
		isDragging = false;
		pointsList.Clear();
		lineObject.SetActive(true);
	}

	public void RemoveLine(string line) {
		// The temporary line is only cleared, never destroyed, so drawing can go on.
		if (line == tempLineName) {
			ClearLine();
		} else {
			Destroy(container.transform.Find(line).gameObject);
		}
	}

	public void RemoveAllLines() {
		// All lines are destroyed, the temporary one included, so a new temporary line is built at
		// once.
		Utility.DestroyChildren(container.transform);
		InitTempLine();
	}

	void Update() {
		if (isDragging && !multiPoints) {
			Vector2 localPoint;
			// The screen pointer is mapped into the container's local space with the main camera.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, Input.mousePosition, Camera.main, out localPoint);
			AddPoint(localPoint);
		}
	}
}

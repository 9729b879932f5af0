/*
 * Locks the attached AspectRatioFitter so the image's height sets its width at a 3:4 ratio, for
 * example 1440 wide for 1920 tall. It runs in the editor too, and OnDestroy makes the fitter
 * editable again.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode, RequireComponent(typeof(Image), typeof(AspectRatioFitter))]
public class BackgroundImage : MonoBehaviour {
	private AspectRatioFitter aspectRatioFitter;

	void Start() {

	}

	void OnEnable() {
		aspectRatioFitter = GetComponent<AspectRatioFitter>();
		aspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
		aspectRatioFitter.aspectRatio = 0.75f;
		aspectRatioFitter.hideFlags = HideFlags.NotEditable;
	}

	void OnDestroy() {
		aspectRatioFitter.hideFlags = HideFlags.None;
	}

	void Update() {

	}
}

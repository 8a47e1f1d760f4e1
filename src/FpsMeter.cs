/*
 * Shows each frame's instant frame rate beside the seconds since the last key or touch input.
 */
using UnityEngine;
using UnityEngine.UI;

public class FpsMeter : MonoBehaviour {
	#region Private Fields

	private Text text;
	private float lastInputTime;

	#endregion

	#region Unity Methods

	void Start() {
		text = GetComponent<Text>();
	}

	void Update() {
		if (Input.anyKey || Input.touchCount > 0) {
			lastInputTime = Time.time;
		}
		// A deltaTime of 0.0167 reads as about 60.
		text.text = 1 / Time.deltaTime + " : " + (Time.time - lastInputTime);
	}

	#endregion
}

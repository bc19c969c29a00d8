/*
 * Turns the object 90 degrees about y for each tap on its child named Button, easing toward that
 * target over frames.
 */
using UnityEngine;
using System;
using TouchScript.Gestures;

public class Pan_Object : MonoBehaviour {
	private Quaternion targetRotation;

	private void Awake() {
		targetRotation = transform.localRotation;
	}
	
	private void OnEnable() {
		transform.FindChild("Button").GetComponent<TapGesture>().Tapped += tapStateChangeHandler;
	}
	
	private void OnDisable() {
		transform.FindChild("Button").GetComponent<TapGesture>().Tapped -= tapStateChangeHandler;
	}
	
	private void Update() {
		// Covers 10% of the remaining angle each frame, so the turn slows as it nears the target.
		transform.localRotation = Quaternion.Lerp(transform.localRotation, targetRotation, 0.1f);
	}
	
	private void tapStateChangeHandler(object sender, EventArgs e) {
		targetRotation = Quaternion.Euler(0, 90, 0)*targetRotation;
	}
}

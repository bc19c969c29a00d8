/*
 * Makes a button sink while pressed and spring back on release, moving it on local y relative to
 * the height recorded in Awake.
 */
using UnityEngine;
using System;
using TouchScript.Gestures;

public class Pan_Button : MonoBehaviour {
	private float startY;

	private void Awake() {
		startY = transform.localPosition.y;
	}
	
	private void OnEnable() {
		GetComponent<PressGesture>().Pressed += pressedHandler;
		GetComponent<ReleaseGesture>().Released += releasedHandler;
	}
	
	private void OnDisable() {
		GetComponent<PressGesture>().Pressed -= pressedHandler;
		GetComponent<ReleaseGesture>().Released -= releasedHandler;
	}
	
	private void releasedHandler(object sender, EventArgs e) {
		transform.localPosition = new Vector3(0, startY, 0);
	}
	
	private void pressedHandler(object sender, EventArgs e) {
		// Sinks by 90% of the y scale: startY 2 and scale 1 give y 1.1; x and z are forced to
		// zero.
		transform.localPosition = new Vector3(0, startY - transform.localScale.y*0.9f, 0);
	}
}

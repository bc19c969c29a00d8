/*
 * Gives the object a new random color from a fixed six-color palette each time its TapGesture
 * fires.
 */
using UnityEngine;
using System;
using TouchScript.Gestures;

public class Layers_Sprite : MonoBehaviour {
	#region Unity lifecycle

	private void OnEnable() {
		GetComponent<TapGesture>().Tapped += tappedHandler;
	}

	private void OnDisable() {
		GetComponent<TapGesture>().Tapped -= tappedHandler;
	}

	#endregion

	#region Private functions

	private static Color[] COLORS = new []{Color.yellow, Color.red, Color.magenta, Color.green, Color.cyan, Color.blue};
	private void changeColor() {
		var col = COLORS[UnityEngine.Random.Range(0, COLORS.Length)];
		while (col == GetComponent<Renderer>().material.color) col = COLORS[UnityEngine.Random.Range(0, COLORS.Length)];
		GetComponent<Renderer>().material.color = col;
	}

	#endregion

	#region Event handlers

	private void tappedHandler(object sender, EventArgs eventArgs) {
		changeColor();
	}

	#endregion
}

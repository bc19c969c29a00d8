/*
 * Breaks a tapped cube into eight half-size copies of itself that share one random color and fly
 * apart. The copies carry this component too, so they split again until they fall below a minimum
 * size.
 */
using UnityEngine;
using System;
using TouchScript.Gestures;

public class Tap_Breaker : MonoBehaviour {
	#region Public properties

	public float Power = 10f;
	
	#endregion
	
	#region Private variables

	/// <summary>
	/// One offset per octant; divided by 4 in the handler, each lands at the center of that octant
	/// in the cube's local space.
	/// </summary>
	private Vector3[] directions = new[]{ new Vector3(1,-1,1), new Vector3(-1,-1,1), new Vector3(-1,-1,-1),  new Vector3(1,-1,-1),
		new Vector3(1,1,1), new Vector3(-1,1,1), new Vector3(-1,1,-1),  new Vector3(1,1,-1) };
	
	#endregion
	
	#region Unity lifecycle

	private void OnEnable() {
		GetComponent<TapGesture>().Tapped += tappedHandler;
	}

	private void OnDisable() {
		GetComponent<TapGesture>().Tapped -= tappedHandler;
	}
	
	#endregion
	
	#region Event handlers

	private void tappedHandler(object sender, EventArgs e) {
		// Pieces at or below 0.05 in x scale ignore taps; from scale 1 the halvings run 0.5, 0.25,
		// 0.125, 0.0625, then 0.03125, which stops.
		if (transform.localScale.x > 0.05f) {
			var col = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
			for (int i = 0; i < 8; i++) {
				var neu = Instantiate(gameObject) as GameObject;
				var t = neu.transform;
				t.parent = transform.parent;
				t.name = "Cube";
				t.localScale = 0.5f*transform.localScale;
				t.position = transform.TransformPoint(directions[i]/4);
				t.GetComponent<Rigidbody>().AddForce(Power*UnityEngine.Random.insideUnitSphere, ForceMode.VelocityChange);
				t.GetComponent<Renderer>().material.color = col;
			}
			Destroy(gameObject);
		}
	}

	#endregion
}

/*
 * Moves the object forward along local z at Speed units per second and destroys it once z passes
 * 100.
 */
using UnityEngine;

public class InputExample_Ball : MonoBehaviour {
	#region Public properties

	public float Speed = 1f;

	#endregion
	
	#region Unity methods
	
	private void Update() {
		transform.localPosition += Vector3.forward*Speed*Time.deltaTime;
		if (transform.localPosition.z > 100) Destroy(gameObject);
	}
	
	#endregion
}

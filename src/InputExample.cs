/*
 * Spawns a copy of Prefab under each touch that begins, while this component is enabled.
 */
using UnityEngine;
using TouchScript;

public class InputExample : MonoBehaviour {
    #region Public properties

    public GameObject Prefab;

    #endregion
	
	#region Unity methods
	
	private void OnEnable() {
        if (TouchManager.Instance != null)
		    TouchManager.Instance.TouchesBegan += touchBeganHandler;
	}
	
	private void OnDisable() {
        if (TouchManager.Instance != null)
		    TouchManager.Instance.TouchesBegan -= touchBeganHandler;
	}
	
	#endregion
	
	#region Private functions

	private void spawnPrefabAt(Vector2 position) {
		var go = Instantiate(Prefab) as GameObject;
		// A screen point needs a z depth to become a world point; 10 places the copy ten units in
		// front of the main camera.
		go.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(position.x, position.y, 10));
	}

	#endregion
	
	#region Event handlers

	private void touchBeganHandler(object sender, TouchEventArgs e) {
		foreach (var touch in e.Touches) spawnPrefabAt(touch.Position);
	}

	#endregion
}

/*
 * Despawns its object through LevelManager DespawnTime seconds after each enable, if still active.
 */
using UnityEngine;

public class TimedDespawn : MonoBehaviour {

	public float DespawnTime = 2f;

	public void OnEnable() {
		Invoke ("Despawn",DespawnTime);	
	}
	
	void Despawn() {
		if(gameObject.activeSelf) {

            LevelManager.instance.Despawn(transform, false);
		}
	}

}

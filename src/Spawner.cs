/*
 * Holds the path that orbs from this spawner follow and registers itself with Level while playing.
 * Each frame it animates its UVs only during unpaused play. In the editor it keeps the path's name
 * equal to the object's name plus "_Path".
 */
using UnityEngine;

[ExecuteInEditMode]
public class Spawner : MonoBehaviour {

    public iTweenPath PathRef;
	public AnimatedUVs AnimatedUVRef;

	[HideInInspector]
	public Vector3[] PathPoints;

	void Awake() {

		if(Application.isPlaying) {

			// Nodes are copied once here, so later edits to the path do not reach orbs.
			PathPoints = PathRef.nodes.ToArray();

			if(Level.instance) {
				Level.instance.Spawners.Add(this);
			}
		}
	}

	void LateUpdate() {
		if(Application.isPlaying) {

			if(GameManager.instance) {
				
				bool isPlaying = (GameManager.instance.Playing && !GameManager.instance.Paused);

				AnimatedUVRef.Animate = isPlaying;
			}
		}
		else {
			if (Application.isEditor && PathRef && PathRef.pathName != gameObject.name + "_Path") {

				PathRef.pathName = gameObject.name + "_Path";
            }
		}
	}

	void OnDrawGizmos() {

		Gizmos.color = Color.green;
		Gizmos.DrawWireSphere(transform.position, 0.5f);
	}

}

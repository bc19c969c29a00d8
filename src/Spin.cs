using UnityEngine;

public class Spin : MonoBehaviour
{
	// Degrees a second about each axis.
	public Vector3 speed = new Vector3(0, 0, 90f);
	[HideInInspector]
	public float multiplier = 1f;

	void Update()
	{
		transform.Rotate(speed * multiplier * Time.deltaTime);
	}
}

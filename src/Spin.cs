using UnityEngine;

public class Spin : MonoBehaviour
{
	/// <summary>
	/// Degrees a second about each axis.
	/// </summary>
	public Vector3 speed = new Vector3(0, 0, 90f);
	[HideInInspector]
	public float multiplier = 1f;

	void Update()
	{
		transform.Rotate(speed * multiplier * Time.deltaTime);
	}
}

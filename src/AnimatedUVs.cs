/*
 * Scrolls the renderer's main texture by uvAnimationRate per second, accumulating the offset in
 * LateUpdate while Animate is true.
 */
using UnityEngine;

public class AnimatedUVs : MonoBehaviour
{
	public Vector2 uvAnimationRate = new Vector2(0, 1f);
	public bool Animate = true;

	private Vector2 _uvOffset = Vector2.zero;

	void LateUpdate()
	{
		if(Animate)
		{
			_uvOffset += uvAnimationRate * Time.deltaTime;
			GetComponent<Renderer>().material.mainTextureOffset = _uvOffset;
		}
	}
}

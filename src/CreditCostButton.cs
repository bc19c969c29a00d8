/*
 * Shows the outline only while the button is interactable, checked every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreditCostButton : MonoBehaviour 
{
	public Image OutlineRef;
	public Button ButtonRef;

	void Update()
	{
		OutlineRef.enabled = ButtonRef.interactable;
	}
}

/*
 * Shows the locked icon whenever the button is not interactable, refreshed each physics step.
 */
using UnityEngine;
using UnityEngine.UI;

public class DifficultyButton : MonoBehaviour
{
	public Button ButttonRef;
	public Image LockedIconRef;

	void FixedUpdate() 
	{
		LockedIconRef.enabled = !ButttonRef.interactable;
	}
}

/*
 * Tints the image once at start with the colour GameManager gives for the chosen ability rareness,
 * and skips a null image reference.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof(Image))]
[ExecuteInEditMode]
public class ImageRarenessColor : MonoBehaviour 
{
	public Image ImageRef;
	public Ability.AbilityRareness Rareness;
	
	void Start() 
	{
		SetColor();
	}

	void SetColor()
	{
		if (ImageRef != null)
		{
			ImageRef.color = GameManager.instance.GetAbilityRarenessColor(Rareness).SetColor;
		}
	}
}

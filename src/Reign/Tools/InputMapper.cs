/*
 * Shows on a UI text the last analog axis (of axes 1–20) pushed past half its range, or the last
 * key code pressed, to help map controller inputs.
 */
namespace Reign.Tools
{
	using UnityEngine;
	using UnityEngine.UI;
	
	public class InputMapper : MonoBehaviour
	{
		public Text InputText;

		private void Update()
		{
			for (var i = 0; i != 20; i++) 
			{
				float axis = Input.GetAxis("Axis" + (i + 1));
				
				if (Mathf.Abs(axis) >= 0.5f)
				{
					InputText.text = string.Format("Axis {0} of value {1}", i + 1, axis);
				}
			}

			for (var i = 0; i != 430; i++) 
			{
				if (Input.GetKeyDown((KeyCode)i))
				{
					InputText.text = string.Format("Key/Button pressed {0}", (KeyCode)i);
				}
			}
		}
	}
}

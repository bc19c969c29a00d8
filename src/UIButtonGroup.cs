/*
 * Tints each button's image to show whether it is selected or normal, working either as a
 * single-choice group or as a set of independent toggles. Setup records each image's starting
 * color as its normal color and adds a click listener that carries the button's index.
 * OnButtonClicked then routes each click to SelectButton or DeselectButton.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class ButtonSelection
{
	public Button Button;
	public Image ButtonImage;
	public bool StartSelected = false;
	public Color SelectedColor = Color.grey;

	[HideInInspector] public bool IsSelected = false;
	[HideInInspector] public Color NormalColor = Color.white;
}



public class UIButtonGroup : MonoBehaviour 
{
	public ButtonSelection[] Buttons;
	public bool OnlyOneSelected = true;
	[HideInInspector] public int SelectedIndex = -1;

	private void Awake()
	{
		Setup();
	}

	private void Setup()
	{
		for(int i = 0; i < Buttons.Length; ++ i)
		{
			if((Buttons[i].Button != null && Buttons[i].ButtonImage != null))
			{
				Buttons[i].NormalColor = Buttons[i].ButtonImage.color;
				// The index is passed as a method argument, so each lambda keeps its own value.
				AddButtonEvent(Buttons[i].Button, i);
				if(Buttons[i].StartSelected)
				{
					if(OnlyOneSelected)
					{
						// With OnlyOneSelected, only the first button marked StartSelected ends up
						// selected.
						if(SelectedIndex == -1)
						{
							SelectButton(i, true);
						}
					}
					else
					{
						SelectButton(i, true);
					}
				}
			}
		}
	}

	private void AddButtonEvent(Button button, int index)
	{
		button.onClick.AddListener(
			() => {this.OnButtonClicked(index);}
		);
	}

	public void SelectButton(int index, bool doNotDeselect = false)
	{
		if(index >= 0 && index < Buttons.Length)
		{
			// In single-choice mode, clicking the button that is already selected does nothing.
			if(index != SelectedIndex && Buttons[index].ButtonImage != null)
			{
				if(!doNotDeselect && OnlyOneSelected && SelectedIndex != -1)
                {
                    DeselectAllButtons();
                }
				SelectedIndex = index;
				Buttons[index].IsSelected = true;
				Buttons[index].ButtonImage.color = Buttons[index].SelectedColor;
			}
		}
	}

	public void DeselectButton(int index)
	{
		if(Buttons[index].ButtonImage != null)
		{
			// SelectedIndex is cleared whichever button is deselected, and in toggle mode it only
			// tracks the most recent selection.
			SelectedIndex = -1;
			Buttons[index].IsSelected = false;
			Buttons[index].ButtonImage.color = Buttons[index].NormalColor;
		}
	}

	public void DeselectAllButtons()
	{
		for(int i = 0; i < Buttons.Length; ++ i)
		{
			if(Buttons[i].ButtonImage != null)
			{
				DeselectButton(i);
			}
		}
	}

	private void OnButtonClicked(int index)
	{
		if(!OnlyOneSelected && Buttons[index].IsSelected)
		{
			DeselectButton(index);
		}
		else
		{
			SelectButton(index, false);
		}
	}
}

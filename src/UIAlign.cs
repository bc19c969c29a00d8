/*
 * Lays out a list of RectTransforms in a row or column, placing each at a running cursor that
 * advances by the element's width or height plus Spacing. Align makes one pass that positions the
 * elements from StartingOffset toward the chosen side and records their extent in TotalSize. For
 * Center it makes a second pass that starts again at minus half that extent. It also runs in edit
 * mode: Start aligns when AlignOnStart is set, and ticking AlignNow in the inspector triggers one
 * Align and then clears itself.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class UIAlign : MonoBehaviour 
{
	public enum UIAlignDirection
	{
		Horizontal,
		Vertical,
	}

	public enum UIAlignJustified
	{
		LeftOrBottom,
		Center,
		RightOrTop
	}

	public bool AlignNow;
	public bool AlignOnStart = true;
	public bool IgnoreInActive = true;
	public bool AdjustPivot = true;

	public UIAlignDirection AlignDirection = UIAlignDirection.Horizontal;
	public UIAlignJustified AlignJustified = UIAlignJustified.LeftOrBottom;
	public List<RectTransform> UiElements = new List<RectTransform>();
	public float StartingOffset = 0;
	public float Spacing = 0;

	/// <summary>
	/// Holds the cursor's final distance minus the trailing gap. For example, horizontal and
	/// LeftOrBottom with StartingOffset 10, Spacing 5 and widths 100 and 50: the elements land at x
	/// 10 and 115, the cursor ends at 170, and TotalSize is 165, which includes the offset.
	/// </summary>
	[HideInInspector] public float TotalSize;

	// Use this for initialization
	private void Start () 
	{
		if(AlignOnStart)
		{
			Align();
		}
	}

	public void Align()
	{
		if(UiElements != null && UiElements.Count > 0)
		{
			RectTransform element;
			Vector3 startPos = Vector3.zero;
			bool firstHere = true;
			int i, k;
			for(i = 0; i < UiElements.Count; ++ i)
			{
				element = UiElements[i];
				if(element != null)
				{
					if(IgnoreInActive && !element.gameObject.activeSelf)
					{
						continue;
					}
					if(firstHere)
					{
						firstHere = false;
						// Only the first element actually placed adds StartingOffset, so skipped
						// null or inactive entries do not use it up. For vertical alignment the
						// first element's height is added as well, so with the pivot that
						// AdjustPivot assigns, its nearer edge sits StartingOffset from the
						// origin.
						if(AlignDirection == UIAlignDirection.Vertical)
						{
							if(AlignJustified == UIAlignJustified.LeftOrBottom)
							{
								startPos.y += StartingOffset + element.rect.height;
							}
							else if(AlignJustified == UIAlignJustified.RightOrTop)
							{
								startPos.y -= StartingOffset + element.rect.height;
							}
						}
						else if(AlignDirection == UIAlignDirection.Horizontal)
						{
							if(AlignJustified == UIAlignJustified.LeftOrBottom)
							{
								startPos.x += StartingOffset;
							}
							else if(AlignJustified == UIAlignJustified.RightOrTop)
							{
								startPos.x -= StartingOffset;
							}
						}
					}
					element.transform.localPosition = startPos;

					if(AdjustPivot)
					{
						element.pivot = PivotBasedOnDirection();
						// Pivot and anchors are reassigned on every Align, which overwrites any
						// values set in the editor.
						element.anchorMin = element.anchorMax = element.pivot;
					}
					
					if(AlignDirection == UIAlignDirection.Vertical)
					{
						if(AlignJustified == UIAlignJustified.RightOrTop)
						{
							startPos.y -= element.rect.height + Spacing;
						}
						else
						{
							startPos.y += element.rect.height + Spacing;
						}
					}
					else
					{
						if(AlignJustified == UIAlignJustified.RightOrTop)
						{
							startPos.x -= element.rect.width + Spacing;
						}
						else
						{
							startPos.x += element.rect.width + Spacing;
						}
					}
				}
			}

			if(AlignDirection == UIAlignDirection.Vertical)
			{
				TotalSize = Mathf.Abs(startPos.y) - Spacing;
			}
			else
			{
				TotalSize = Mathf.Abs(startPos.x) - Spacing;
			}

			if(AlignJustified == UIAlignJustified.Center)
			{
				if(AlignDirection == UIAlignDirection.Vertical)
				{
					startPos = new Vector3(0, TotalSize * -0.5f, 0);
				}
				else
				{
					startPos = new Vector3(TotalSize * -0.5f, 0, 0);
				}
				for(k = 0; k < UiElements.Count; ++ k)
				{
					element = UiElements[k];
					if(element != null)
					{
						if(IgnoreInActive && !element.gameObject.activeSelf)
						{
							continue;
						}
						element.transform.localPosition = startPos;
						if(AlignDirection == UIAlignDirection.Vertical)
						{
							startPos.y += element.rect.height + Spacing;
						}
						else
						{
							startPos.x += element.rect.width + Spacing;
						}
					}
				}
			}
		}
	}
	
	private Vector2 PivotBasedOnDirection()
	{
		Vector2 pivot = Vector2.zero;
		if(AlignDirection == UIAlignDirection.Vertical)
		{
			if(AlignJustified == UIAlignJustified.RightOrTop)
			{
				pivot = new Vector2(0f, 0f);
			}
			else if(AlignJustified == UIAlignJustified.Center)
			{
				pivot = new Vector2(0f, 0f);
			}
			else
			{
				pivot = new Vector2(0f, 1f);
			}
		}
		else
		{
			if(AlignJustified == UIAlignJustified.RightOrTop)
			{
				pivot = new Vector2(1f, 0f);
			}
			else if(AlignJustified == UIAlignJustified.Center)
			{
				pivot = new Vector2(0f, 0f);
			}
			else
			{
				pivot = new Vector2(0f, 0f);
			}
		}
		return pivot;
	}
	
	// Update is called once per frame
	private void Update () 
	{
		if(!Application.isPlaying && AlignNow)
		{
			AlignNow = false;
			Align();
		}
	}
}

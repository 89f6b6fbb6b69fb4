/*
 * Shows a fixed-height window onto a vertical list of transforms, driven by an NGUI scroll bar.
 * AddElement stacks each element under the "Elements" child, one ElementHeight below the previous
 * one. Start sizes the bar, and sets its thumb size from how many rows fit. UpdateWindow runs
 * every frame: it turns the bar value into a first visible index, shifts the whole stack up so
 * that element sits at the top, and activates only the rows that fit. OnScroll feeds wheel input
 * back into the bar value.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class DynamicWindowScrollWindow : MonoBehaviour 
{
	public float Width;
	public float Height;
	public float ElementHeight;

	private List<Transform> scrollElements = new List<Transform>();
	private Transform elementParent;
	private UIScrollBar scrollBar;
	/// <summary>
	/// Whole rows that fit in the window, truncated: Height 100 with ElementHeight 30 gives 3.
	/// </summary>
	private int numVisibleElements;

	/// <summary>
	/// Starts at -1, which no computed index (always 0 or more) can equal, so the first
	/// UpdateWindow call always lays the rows out.
	/// </summary>
	private int curStartIndex = -1;

	void Start () 
	{
		Transform scroller = transform.Find("Scroll Bar");
		scroller.localPosition = new Vector3(Width, 0, 0);
		UIWidget widget = scroller.gameObject.GetComponent<UIWidget>();
		widget.height = (int)Height;
		widget.width = 20;

		scrollBar = GetComponentInChildren<UIScrollBar>();
		scrollBar.foregroundWidget.ResizeCollider();

		elementParent = transform.Find("Elements");

		numVisibleElements = (int)(Height / ElementHeight);
		UpdateWindow();

		if (scrollElements.Count == 0)
		{
			scrollBar.barSize = 1;
		}
		else
		{
			// The thumb shows the visible share of the list: 5 visible of 10 elements gives 0.5,
			// clamped to 0..1.
			scrollBar.barSize = Mathf.Min(1, Mathf.Max(0, (float)numVisibleElements / (float)scrollElements.Count));
		}
		StartCoroutine(FinishInit());
	}

	/// <summary>
	/// Runs one frame after Start and resizes the collider of the scroll bar's own widget; Start
	/// only resized the foreground's collider.
	/// </summary>
	private IEnumerator FinishInit()
	{
		yield return null;
		scrollBar.GetComponent<UIWidget>().ResizeCollider();
	}

	void Update()
	{
		UpdateWindow();
	}

	/// <summary>
	/// Lazy lookups let this run even if Start has not yet filled elementParent and scrollBar.
	/// Layout is redone only when the first visible index changes, so calling it every frame is
	/// cheap.
	/// </summary>
	public void UpdateWindow()         
	{
		if (elementParent == null)
		{
			elementParent = transform.Find("Elements");
		}
		
		if (scrollBar == null)
		{
			Transform scroller = transform.Find("Scroll Bar");
			scrollBar = scroller.GetComponent<UIScrollBar>();
			numVisibleElements = (int)(Height / ElementHeight);
		}

		if (scrollBar != null)
		{
			int numRows = Math.Max(0, scrollElements.Count - numVisibleElements);
			// Example: 10 elements, 5 visible, so numRows is 5; a value of 0.5 gives floor(2.5) =
			// 2, and elements 2 to 6 are shown.
			int startIndex = (int)Math.Floor(scrollBar.value * numRows);
			if (startIndex != curStartIndex)
			{
				curStartIndex = startIndex;
		
				// Element i sits at y = -i * ElementHeight, so raising the parent by curStartIndex
				// * ElementHeight puts the first visible element at y = 0.
				elementParent.localPosition = new Vector3(0, curStartIndex * ElementHeight, 0);
		
				int i = 0;
				foreach (Transform element in scrollElements)
				{
					if (i < curStartIndex || i >= curStartIndex + numVisibleElements)
					{
						element.gameObject.SetActive(false);
					}
					else
					{
						element.gameObject.SetActive(true);
					}
		
					i++;
				}
			}
		}
	}

	public void AddElement(Transform _scrollElementTrans)
	{
		if (elementParent == null)
		{
			elementParent = transform.Find("Elements");
		}

		_scrollElementTrans.parent = elementParent;
		// Uses the count before the add, so the first element lands at 0, the second at
		// -ElementHeight, and so on.
		_scrollElementTrans.localPosition = new Vector3(0, -ElementHeight * scrollElements.Count, 0);

		scrollElements.Add(_scrollElementTrans);
	}

	public void OnScroll(GameObject go, float scrollDelta)
	{
		// Positive deltas move toward the start of the list; clamping keeps the value within the
		// bar's 0..1 range.
		scrollBar.value = Mathf.Clamp01(scrollBar.value - scrollDelta);
	}
}

/*
 * Displays a text label inside a clipped NGUI panel, with a scroll bar that appears only when the
 * text is taller than the panel. Initialize sets the clip rectangle, the font, the style and the
 * size, and wires wheel events on the label to OnScroll. The first Update measures the laid-out
 * label in lines, decides whether the bar is needed, and sizes its thumb. From then on, each
 * Update turns the bar value into a first visible line, and UpdateWindow moves the label up by
 * that many line heights.
 */
using UnityEngine;
using System;

public class DynamicWindowScrollableLabel : MonoBehaviour 
{
	private int fontSize = 20;
	private bool loaded = false;
	private int height;
	private UIScrollBar scrollBar;
	private UILabel widgetLabel;
	private int numLines;
	private int visibleLines;
	private float lineHeight;

	public void Initialize(DynamicWindow _parent, float _width, float _height, string _text, string _font, float _fontSize, UIWidget.Pivot _pivot, bool _outline, int _depth, string _style)
	{
		UIPanel panel = GetComponent<UIPanel>();
		// Centring the clip region at (w/2, -h/2) makes it cover a w by h rectangle that hangs
		// down and right from the panel's origin. The panel is drawn one depth above the parent
		// window's panel.
		panel.baseClipRegion = new Vector4(_width / 2, -_height / 2, _width, _height);
		panel.depth = _parent.GetComponent<UIPanel>().depth + 1;

		//Set up scrollbar area.
		Transform scroller = transform.Find("Scroll Bar");
		// The bar sits 15 units inside the right edge, and it stays hidden until the first Update
		// shows it if the text overflows.
		scroller.localPosition = new Vector3(_width - 15, 0, 0);
		scroller.gameObject.GetComponent<UIWidget>().height = (int)_height;
		scroller.gameObject.GetComponent<UIWidget>().width = 20;
		scrollBar = GetComponentInChildren<UIScrollBar>();
		scroller.gameObject.SetActive(false);

		//Set up label area.	
		Transform labelTrans = transform.Find("Label");
		widgetLabel = labelTrans.GetComponent<UILabel>();
		widgetLabel.text = _text;

		height = (int)_height;

		UIEventListener listener = labelTrans.GetComponent<UIEventListener>();
		if (!listener)
		{
			listener = labelTrans.gameObject.AddComponent<UIEventListener>();
		}
		listener.onScroll = OnScroll;

		if (_style == "bold")
		{
			widgetLabel.fontStyle = FontStyle.Bold;
		}
		else if (_style == "italic")
		{
			widgetLabel.fontStyle = FontStyle.Italic;
		}
		else if (_style == "boldanditalic")
		{
			widgetLabel.fontStyle = FontStyle.BoldAndItalic;
		}

		if (_font != null && _font != "")
		{
			// Matches fonts from the parent's library by name; if several match, the last one
			// wins. If none match, the label keeps its current font.
			foreach (UIFont bitmapFont in _parent.FontLibrary)
			{
				if (bitmapFont.name == _font)
				{
					widgetLabel.bitmapFont = bitmapFont;
				}
			}
		}

		if (widgetLabel.bitmapFont.isDynamic)
		{
			// Dynamic fonts are shrunk to three quarters of the requested size, e.g. 20 becomes
			// 15. The stored fontSize uses the shrunk value, so the line maths in Update matches
			// what is drawn.
			_fontSize *= 0.75f;
		}

		fontSize = (int)_fontSize;

		widgetLabel.fontSize = (int)_fontSize;
		// The label is 30 units narrower than the panel, which leaves room for the scroll bar.
		widgetLabel.width = (int)(_width - 30);
		widgetLabel.depth = _depth + 1;

		if (_outline)
		{
			widgetLabel.effectStyle = UILabel.Effect.Outline;
		}
	}

	void Update()
	{
		// Measuring is deferred to the first Update, so it reads the label height after Initialize
		// has set the text, font and width.
		if (!loaded)
		{
			loaded = true;

			//Set up scrollbar area.
			Transform scroller = transform.Find("Scroll Bar");

			// Example: label height 300, spacingY 5 and fontSize 15 give 20 per line, so numLines
			// is 15; with a panel height of 150, visibleLines is floor(7.5) = 7.
			numLines = (int)(widgetLabel.height / (float)(widgetLabel.spacingY + fontSize));

			lineHeight = (widgetLabel.spacingY + fontSize);

			visibleLines = (int)(height / (float)(widgetLabel.spacingY + fontSize));

			if (numLines <= visibleLines)
			{
				scroller.gameObject.SetActive(false);
			}
			else
			{
				UpdateWindow();
				scroller.gameObject.SetActive(true);
		
				if (numLines == 0)
				{
					scrollBar.barSize = 1;
				}
				else
				{
					scrollBar.barSize = Mathf.Min(1, Mathf.Max(0, (float)visibleLines / (float)numLines));
				}
				scrollBar.value = 0;
			}
		}

		int numRows = Math.Max(0, numLines - visibleLines);
		int startIndex = (int)Math.Floor(scrollBar.value * numRows);
		if (startIndex != curStartIndex)
		{
			curStartIndex = startIndex;
			UpdateWindow();
		}

	}

	private int curStartIndex = 0;

	private void UpdateWindow()         
	{
		widgetLabel.transform.localPosition = new Vector3(0, curStartIndex * lineHeight, 0);
	}

	public void OnScroll(GameObject go, float scrollDelta)
	{
		// Positive wheel deltas scroll toward the top; the result is clamped to 0..1.
		scrollBar.value = Mathf.Clamp01(scrollBar.value - scrollDelta);
	}
}

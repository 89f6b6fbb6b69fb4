/*
 * Floating dialog with a title, a description and two buttons that reports the chosen button to a
 * callback. Initialize must run first because it finds the frame, which IsMouseOverPanel reads.
 * Either button passes targetId, dialogId and 0 or 1 to the callback, then closes the window by
 * unregistering it and destroying it.
 */
using UnityEngine;

public class TwoButtonDialog : FloatingPanel
{
	// -- Public Members --
	public UILabel TitleLabel;
	public UILabel DescLabel;

	public UILabel Button1Label;
	public UILabel Button2Label;

	// -- Private Members --
	private Transform frame;
	public Transform button1;
	public Transform button2;

	private ulong targetId;
	private string dialogId;

	private DialogCallback dialogCallback;

	public void Start()
	{
	}

	public void Initialize(DialogCallback _callbackFunc, ulong _targetId, string _dialogId, string _titleStr, string _descStr,
	                       string _button1Str, string _button2Str)
	{
		// Child lookups by name overwrite any inspector-assigned button1 and button2.
		frame = transform.Find("FrameSprite");
		button1 = transform.Find("Button1");
		button2 = transform.Find("Button2");

		if (TitleLabel != null)
		{
			TitleLabel.text = _titleStr;
		}

		if (DescLabel != null)
		{
			DescLabel.text = _descStr;

			// Example: a description 100 units tall makes the frame 220 tall with buttons at y
			// -180; the frame only grows, never shrinks.
			float totDescH = DescLabel.relativeSize.y * DescLabel.transform.localScale.y;

			if (frame != null && frame.localScale.y < totDescH + 120)
			{
				frame.localScale = new Vector3(frame.localScale.x, totDescH + 120, 1);
				button1.localPosition = new Vector3(button1.localPosition.x, -(totDescH + 80), button1.localPosition.z);
				button2.localPosition = new Vector3(button2.localPosition.x, -(totDescH + 80), button2.localPosition.z);
			}
		}

		if (Button1Label != null)
		{
			Button1Label.text = _button1Str;
		}

		if (Button2Label != null)
		{
			Button2Label.text = _button2Str;
		}

		dialogCallback = _callbackFunc;
		targetId = _targetId;
		dialogId = _dialogId;
	}

	public void OnButton1(GameObject _go)
	{
		ButtonClicked(0);
	}

	public void OnButton2(GameObject _go)
	{
		ButtonClicked(1);
	}

	/// <summary>
	/// Button 1 reports 0 and button 2 reports 1; without a callback the dialog still closes.
	/// </summary>
	public void ButtonClicked(int _buttonId)
	{
		if (dialogCallback != null)
		{
			dialogCallback(targetId, dialogId, _buttonId);
		}

		CloseWindow();
	}

	public override void CloseWindow()
	{
		FloatingPanelManager.Instance.RemovePanel(this);
		Destroy(gameObject);
	}

	public override bool IsMouseOverPanel(Vector3 _mousePosition)
	{
		Vector3 mousePos = GetPosInWindow(_mousePosition);
		// Hit test against a rectangle from the window origin whose size is the frame's local
		// scale.
		return mousePos.x >= 0 && mousePos.x < frame.localScale.x &&
			mousePos.y >= 0 && mousePos.y < frame.localScale.y;
	}

	public delegate void DialogCallback(ulong targetId, string dialogId, int buttonResult);
}

/*
 * Floating unit frame showing the name and health of one destructible object, found by targetId.
 * Initialize can place it at the mouse, activates it and starts a drag. Each PanelUpdate refreshes
 * name and health and greys the frame while the target is missing or has no Health stat. When this
 * is the active panel, right-click closes it, and holding or moving the pressed left button starts
 * a drag. Mouse events are forwarded to the target.
 */
using UnityEngine;
using CoreUtil;

public class UnitFramePanel : FloatingPanel
{
	public UILabel NameLabel;
	public UISprite StatBarFrame;
	public UISprite BGSprite;
	public UISlider Slider;

	private bool isMouseDown;
	private float clickTime;
	private Vector2 clickLoc;

	private float holdDelay = 0.2f;
	private float dragDelta = 0.05f;

	private ulong targetId;

	public void Initialize(ulong _targetId, bool _useMousePosition, string _frameType = null)
	{
		float uiScale = ApplicationController.Instance.GameUI.UIScale;

		if (_useMousePosition)
		{
			// Places the frame just left of and below the cursor; y is negated to count down from
			// the top, then scaled to UI units.
			transform.localPosition = new Vector3((Input.mousePosition.x - 20)*uiScale, -(Screen.height - (Input.mousePosition.y + 20))*uiScale, -0.5f);
		}
		
		isActive = true;
		StartDragging();

		// A high panel depth so the frame draws above panels with lower depth.
		GetComponent<UIPanel>().depth = 2000;

		// Placeholder until PanelUpdate finds the target.
		NameLabel.text = "Unknown";

		targetId = _targetId;
	}

	public override void PanelUpdate(FloatingPanel _activePanel)
	{
		base.PanelUpdate(_activePanel);
		
		// See if this is the currently active panel
		if (_activePanel == this)
		{
			if (Input.GetMouseButtonDown(1))
			{
				CloseWindow();
			}

			if (isMouseDown)
			{
				Vector2 diff = (Vector2)Input.mousePosition - clickLoc;
				if (Input.GetMouseButton(0))
				{
					// Drag starts after 0.2 s held or any movement beyond 0.05 pixels, which in
					// practice means any pixel of movement.
					if (Time.time > clickTime + holdDelay || Mathf.Abs(diff.x) > dragDelta || Mathf.Abs(diff.y) > dragDelta)
					{
						StartDragging();
						isMouseDown = false;
					}
				}
				else
				{
					// Released before the thresholds, so no drag; OnMouseUp handles it as a click.
					isMouseDown = false;
				}
			}
		}

		var test = ClientObjectManager.Instance.GetDestructibleObjectById(targetId);
		if (test != null && test.StatValues.ContainsKey("Health"))
		{
			NameLabel.text = NGUIText.StripSymbols(test.DisplayName);

			float curPercent = 0;
			// Only computes the fill fraction when the maximum is non-zero, avoiding division by
			// zero.
			if (test.StatValues["Health"].MaxValue != 0)
			{
				curPercent = (float)(test.StatValues["Health"].CurValue / test.StatValues["Health"].MaxValue);
			}

			Slider.value = curPercent;

			BGSprite.color = Color.white;
			NameLabel.color = Color.white;
		}
		else
		{
			Slider.value = 0;

			BGSprite.color = Color.gray;
			NameLabel.color = Color.gray;
		}
	}

	public void OnMouseDown()
	{
		isMouseDown = true;
		clickTime = Time.time;
		clickLoc = Input.mousePosition;
	}

	public void OnMouseUp()
	{
		var test = ClientObjectManager.Instance.GetDestructibleObjectById(targetId);
		if (test != null)
		{
			// Left Alt with the default control scheme turns the click into an alt-click.
			if (InputController.Instance.CurControlScheme == InputController.MouseControlScheme.Default && 
			    Input.GetKey(KeyCode.LeftAlt))
			{
				test.HandleMouseAltClick();
			}
			else
			{
				test.HandleClick();
			}
		}
	}

	public void OnMouseEnter()
	{
		var test = ClientObjectManager.Instance.GetDestructibleObjectById(targetId);
		if (test != null)
		{
			test.HandleMouseEnter();
		}
	}

	public void OnMouseExit()
	{
		var test = ClientObjectManager.Instance.GetDestructibleObjectById(targetId);
		if (test != null)
		{
			test.HandleMouseExit();
		}
	}

	public void OnClick()
	{
		// In NGUI, touch id -2 is the right mouse button, which is routed to the target's
		// alt-click.
		if (UICamera.currentTouchID == -2)
		{
			var test = ClientObjectManager.Instance.GetDestructibleObjectById(targetId);
			if (test != null)
			{
				test.HandleMouseAltClick();
			}
		}
	}

	public override bool IsMouseOverPanel(Vector3 _mousePosition)
	{
		Vector3 mousePos = GetPosInWindow(_mousePosition);
		// Local y is negated because window positions grow downward while the sprite's local y
		// grows upward.
		return BGSprite != null &&
			mousePos.x >= BGSprite.transform.localPosition.x && mousePos.x < BGSprite.transform.localPosition.x + BGSprite.width &&
				mousePos.y >= -BGSprite.transform.localPosition.y && mousePos.y < -BGSprite.transform.localPosition.y + BGSprite.height;
	}

	public override void CloseWindow()
	{
		FloatingPanelManager.Instance.RemovePanel(this);
		Destroy(gameObject);
	}

	public override string GetPanelSaveData()
	{
		// Saved as "targetId;name", e.g. "42;Goblin".
		return targetId.ToString() + ";" + NameLabel.text;
	}
}

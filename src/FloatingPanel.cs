/*
 * Base class for draggable UI panels that FloatingPanelManager stacks and moves. The manager calls
 * PanelUpdate every frame; it brings a clicked panel to the front and moves a panel that is being
 * dragged. Each drag step reports the new position back to the manager's position cache.
 * GetScreenPos and GetRelativePos convert between panel-local coordinates and screen or mouse
 * coordinates for each of the nine anchor sides. Subclasses override the hit test, closing, depth
 * forcing and save data.
 */
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class FloatingPanel : MonoBehaviour
{
	public string PanelId = "";

	public static int c_FloatingPanelStartDepth = 100;

	protected bool isActive = false;

	protected bool isDraggingPanel = false;

	protected Vector3 dragWindowPos = Vector2.zero;

	protected UIAnchor.Side panelAnchor = UIAnchor.Side.TopLeft;

	protected Transform anchorTrans;

	public UIAnchor.Side PanelAnchor
	{
		get
		{
			return panelAnchor;
		}
		set
		{
			panelAnchor = value;
		}
	}

	public bool IsDraggingPanel
	{
		get
		{
			return isDraggingPanel;
		}
		set
		{
			isDraggingPanel = value;
			// Setting the flag also records the current mouse position as the drag origin, so the
			// first drag frame does not jump.
			dragWindowPos = Input.mousePosition;
		}
	}

	public virtual bool IsFixed => false;

	public virtual bool IsDepthForced => false;

	public virtual int ForceDepth => -1;

	public virtual void PanelUpdate(FloatingPanel _activePanel)
	{
		// Only the panel the manager passes as active responds to a mouse press, by asking to move
		// to the front of the stack.
		isActive = _activePanel == this;
		if (Input.GetMouseButtonDown(0) && isActive)
		{
			FloatingPanelManager.Instance.PopToFront(this);
		}
		if (!isDraggingPanel)
		{
			return;
		}
		// Releasing the left button ends the drag; the panel stays where it was last moved to.
		if (!Input.GetMouseButton(0))
		{
			isDraggingPanel = false;
		}
		else if (Input.mousePosition != dragWindowPos)
		{
			// Screen pixels are multiplied by UIScale to get UI units; for example a 10-pixel move
			// with UIScale 2 moves the panel 20 units.
			Vector3 delta = (Input.mousePosition - dragWindowPos) * GameObjectSingleton<ApplicationController>.Instance.GameUI.UIScale;
			dragWindowPos = Input.mousePosition;
			base.transform.localPosition += delta;
			// Panels without an id move but are not recorded in the manager's position cache.
			if (PanelId != "")
			{
				FloatingPanelManager.Instance.UpdatePanelPos(PanelId, base.transform.localPosition.x, base.transform.localPosition.y, IsFixed, panelAnchor);
			}
		}
	}

	public virtual bool IsMouseOverPanel(Vector3 _mousePosition)
	{
		return false;
	}

	public virtual void CloseWindow()
	{
	}

	public virtual void StartDragging()
	{
		isDraggingPanel = true;
		dragWindowPos = Input.mousePosition;
	}

	/// <summary>
	/// Converts a point local to the panel into screen coordinates measured from the top-left, with
	/// y pointing down and screen size scaled by UIScale. The panel's anchor sets the origin. For a
	/// TopLeft panel at (50,-30), a local point (10,-5) gives (60,35). For a Right-anchored panel,
	/// Screen.width times uiScale is added to x.
	/// </summary>
	public virtual Vector3 GetScreenPos(Vector3 _localPos)
	{
		float uiScale = GameObjectSingleton<ApplicationController>.Instance.GameUI.UIScale;
		float x = 0f;
		float y = 0f;
		switch (panelAnchor)
		{
		case UIAnchor.Side.TopLeft:
		case UIAnchor.Side.Top:
		case UIAnchor.Side.TopRight:
			y = 0f - (_localPos.y + base.transform.localPosition.y);
			break;
		case UIAnchor.Side.BottomLeft:
		case UIAnchor.Side.BottomRight:
		case UIAnchor.Side.Bottom:
			y = 0f - (_localPos.y + base.transform.localPosition.y - (float)Screen.height * uiScale);
			break;
		case UIAnchor.Side.Left:
		case UIAnchor.Side.Right:
		case UIAnchor.Side.Center:
			y = 0f - (_localPos.y + base.transform.localPosition.y - (float)Screen.height * uiScale / 2f);
			break;
		}
		switch (panelAnchor)
		{
		case UIAnchor.Side.TopLeft:
		case UIAnchor.Side.Left:
		case UIAnchor.Side.BottomLeft:
			x = _localPos.x + base.transform.localPosition.x;
			break;
		case UIAnchor.Side.TopRight:
		case UIAnchor.Side.Right:
		case UIAnchor.Side.BottomRight:
			x = 0f - (0f - _localPos.x - base.transform.localPosition.x - (float)Screen.width * uiScale);
			break;
		case UIAnchor.Side.Top:
		case UIAnchor.Side.Bottom:
		case UIAnchor.Side.Center:
			x = (float)Screen.width * uiScale / 2f + base.transform.localPosition.x + _localPos.x;
			break;
		}
		return new Vector3(x, y, 0f);
	}

	/// <summary>
	/// Maps a screen mouse position, with y pointing up, into the panel's local frame for its
	/// anchor, after scaling by UIScale. With TopLeft, screen height 800, uiScale 1 and the panel
	/// at (50,-30), the mouse at (60,765) gives (10,5).
	/// </summary>
	public virtual Vector3 GetRelativePos(Vector3 _mousePosition)
	{
		float uiScale = GameObjectSingleton<ApplicationController>.Instance.GameUI.UIScale;
		float x = 0f;
		float y = 0f;
		switch (panelAnchor)
		{
		case UIAnchor.Side.TopLeft:
		case UIAnchor.Side.Top:
		case UIAnchor.Side.TopRight:
			y = ((float)Screen.height - _mousePosition.y) * uiScale + base.transform.localPosition.y;
			break;
		case UIAnchor.Side.BottomLeft:
		case UIAnchor.Side.BottomRight:
		case UIAnchor.Side.Bottom:
			y = 0f - (_mousePosition.y * uiScale - base.transform.localPosition.y);
			break;
		case UIAnchor.Side.Left:
		case UIAnchor.Side.Right:
		case UIAnchor.Side.Center:
			y = ((float)(Screen.height / 2) - _mousePosition.y) * uiScale + base.transform.localPosition.y;
			break;
		}
		switch (panelAnchor)
		{
		case UIAnchor.Side.TopLeft:
		case UIAnchor.Side.Left:
		case UIAnchor.Side.BottomLeft:
			x = _mousePosition.x * uiScale - base.transform.localPosition.x;
			break;
		case UIAnchor.Side.TopRight:
		case UIAnchor.Side.Right:
		case UIAnchor.Side.BottomRight:
			x = 0f - (((float)Screen.width - _mousePosition.x) * uiScale + base.transform.localPosition.x);
			break;
		case UIAnchor.Side.Top:
		case UIAnchor.Side.Bottom:
		case UIAnchor.Side.Center:
			x = 0f - (((float)(Screen.width / 2) - _mousePosition.x) * uiScale + base.transform.localPosition.x);
			break;
		}
		return new Vector3(x, y, 0f);
	}

	public virtual Vector3 GetPosInWindow(Vector3 _mousePosition)
	{
		return GetRelativePos(_mousePosition);
	}

	/// <summary>
	/// Each stack position gets 20 depth steps starting at 100; for example position 2 gives 140. A
	/// subclass with IsDepthForced uses ForceDepth instead.
	/// </summary>
	public virtual void UpdateDepth(int _newDepth)
	{
		int depth = c_FloatingPanelStartDepth + _newDepth * 20;
		if (IsDepthForced)
		{
			depth = ForceDepth;
		}
		GetComponent<UIPanel>().depth = depth;
	}

	public virtual string GetPanelSaveData()
	{
		return null;
	}
}

/*
 * Owns the stack of open floating panels and a cache of their positions keyed by panel id. The
 * list order is the front-to-back order: index 0 is the front panel and gets the highest UIPanel
 * depth. AddPanel chooses a position from the cache, then a supplied default, then a cascading
 * slot, and parents the new panel under the matching UIAnchor. Drags write positions back through
 * UpdatePanelPos. SaveFloatingPanelLayout and LoadFloatingPanelLayout persist the cache through
 * FloatingPanelXMLContainer and reopen saved unit frames.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FloatingPanelManager : MonoBehaviour
{
	public class FloatingPanelPosition
	{
		public UIAnchor.Side PanelAnchor;

		public Vector2 PanelPosition;

		public bool IsFixed;

		public bool WasOpened;

		public FloatingPanelPosition()
		{
		}

		/// <summary>
		/// Copies only the anchor and position; IsFixed and WasOpened start false in the copy.
		/// </summary>
		public FloatingPanelPosition(FloatingPanelPosition _other)
		{
			PanelAnchor = _other.PanelAnchor;
			PanelPosition = new Vector2(_other.PanelPosition.x, _other.PanelPosition.y);
		}
	}

	private static FloatingPanelManager instance;

	public FloatingPanel ContainerWindowPrefab;

	public FloatingPanel EquipmentWindowPrefab;

	public FloatingPanel SkillsWindowPrefab;

	public FloatingPanel TwoButtonDialogPrefab;

	public FloatingPanel DynamicWindowPrefab;

	public FloatingPanel HtmlWindowPrefab;

	public FloatingPanel CursorActionPrefab;

	public FloatingPanel UnitFramePrefab;

	/// <summary>
	/// The next cascade slot. It starts at a quarter of the screen width minus 130, at y -100, and
	/// GetNextPanelPosition advances it.
	/// </summary>
	private FloatingPanelPosition NextPanelPosition = new FloatingPanelPosition
	{
		PanelAnchor = UIAnchor.Side.TopLeft,
		PanelPosition = new Vector2((float)(Screen.width / 4 - 130), -100f)
	};

	/// <summary>
	/// The player's equipped backpack always uses this bottom-right entry, because AddPanel renames
	/// its id to "PlayerBackpack".
	/// </summary>
	private Dictionary<string, FloatingPanelPosition> panelPositions = new Dictionary<string, FloatingPanelPosition>
	{
		{
			"PlayerBackpack",
			new FloatingPanelPosition
			{
				PanelAnchor = UIAnchor.Side.BottomRight,
				PanelPosition = new Vector2(-358f, 290f)
			}
		}
	};

	private List<FloatingPanel> floatingPanels = new List<FloatingPanel>();

	public static FloatingPanelManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = Object.FindObjectOfType<FloatingPanelManager>();
			}
			return instance;
		}
	}

	/// <summary>
	/// First() throws InvalidOperationException when no panels are registered.
	/// </summary>
	public FloatingPanel FrontPanel => floatingPanels.First();

	public void SendPanelUpdates(FloatingPanel _activePanel)
	{
		// Works over a copy because PanelUpdate can call PopToFront, which reorders floatingPanels
		// while the loop runs.
		FloatingPanel[] panels = floatingPanels.ToArray();
		for (int i = 0; i < panels.Length; i++)
		{
			panels[i].PanelUpdate(_activePanel);
		}
	}

	/// <summary>
	/// Returns the first child UIAnchor on the requested side, then a child named "TopLeftAnchor",
	/// and null when there is neither.
	/// </summary>
	public GameObject GetPanelAnchor(UIAnchor.Side _side)
	{
		UIAnchor[] anchors = GetComponentsInChildren<UIAnchor>();
		foreach (UIAnchor anchor in anchors)
		{
			if (anchor.side == _side)
			{
				return anchor.gameObject;
			}
		}
		Transform topLeftAnchor = base.transform.Find("TopLeftAnchor");
		if (topLeftAnchor != null)
		{
			return topLeftAnchor.gameObject;
		}
		return null;
	}

	private string GetPlayerBackpackPanelId()
	{
		EquipmentObject equippedObject = GameObjectSingleton<ApplicationController>.Instance.Player.GetEquippedObject("Backpack");
		if (equippedObject != null)
		{
			return "Container" + equippedObject.ObjectId;
		}
		return "";
	}

	private string GetCharacterPanelId()
	{
		LocalPlayer player = GameObjectSingleton<ApplicationController>.Instance.Player;
		if (player != null)
		{
			return "Character" + player.ObjectId;
		}
		return "";
	}

	public FloatingPanel AddPanel(FloatingPanel _panelPrefab, string _panelId = "", FloatingPanelPosition _defaultPosition = null, int _forceDepth = -1)
	{
		// Maps the equipped backpack's container id to the fixed "PlayerBackpack" key, so that
		// container always uses the preset position.
		if (_panelId != "" && _panelId == GetPlayerBackpackPanelId())
		{
			_panelId = "PlayerBackpack";
		}
		bool isDraggingPanel = false;
		FloatingPanel panel = GetPanel(_panelId);
		int index = 0;
		// Replacing an open panel keeps its place in the stack and any drag in progress, which are
		// carried over to the new instance.
		if (panel != null)
		{
			index = floatingPanels.IndexOf(panel);
			isDraggingPanel = panel.IsDraggingPanel;
			RemovePanel(_panelId);
		}
		FloatingPanelPosition floatingPanelPosition = _defaultPosition;
		// Order of choice: a cached entry for the id, then the caller's default, then the next
		// cascade slot.
		if (_panelId != "" && panelPositions.ContainsKey(_panelId))
		{
			floatingPanelPosition = panelPositions[_panelId];
		}
		else if (floatingPanelPosition == null)
		{
			floatingPanelPosition = GetNextPanelPosition();
			if ((_panelPrefab as ContainerPanel) != null)
			{
				// Container panels from the cascade are moved a further 200 right and 200 down.
				floatingPanelPosition.PanelPosition = new Vector2(floatingPanelPosition.PanelPosition.x + 200f, floatingPanelPosition.PanelPosition.y - 200f);
			}
		}
		GameObject panelAnchor = GetPanelAnchor(floatingPanelPosition.PanelAnchor);
		if (panelAnchor == null)
		{
			Debug.LogError("Failed to add floating panel with id " + _panelId);
			return null;
		}
		GameObject panelObject = NGUITools.AddChild(panelAnchor, _panelPrefab.gameObject);
		if (_panelId != null && _panelId != "")
		{
			panelObject.name = _panelPrefab.name + "(" + _panelId + ")";
		}
		FloatingPanel newPanel = panelObject.GetComponent<FloatingPanel>();
		newPanel.PanelId = _panelId;
		floatingPanels.Insert(index, newPanel);
		newPanel.IsDraggingPanel = isDraggingPanel;
		newPanel.PanelAnchor = floatingPanelPosition.PanelAnchor;
		panelObject.transform.localPosition = new Vector3(floatingPanelPosition.PanelPosition.x, floatingPanelPosition.PanelPosition.y);
		UpdatePanelDepths();
		if (_panelId != "")
		{
			floatingPanelPosition.WasOpened = true;
			// The position object itself goes into the cache, so later UpdatePanelPos calls change
			// it in place, including a default object passed in by the caller.
			panelPositions[_panelId] = floatingPanelPosition;
		}
		return newPanel;
	}

	public bool HasPanelPosition(string _panelId)
	{
		return panelPositions.ContainsKey(_panelId);
	}

	public bool HasPanel(string _panelId)
	{
		return floatingPanels.Any((FloatingPanel item) => item.PanelId == _panelId);
	}

	public FloatingPanel GetPanel(string _panelId)
	{
		return floatingPanels.FirstOrDefault((FloatingPanel item) => item.PanelId == _panelId);
	}

	public void RemovePanel(FloatingPanel _panel)
	{
		floatingPanels.Remove(_panel);
		UpdatePanelDepths();
	}

	/// <summary>
	/// Asks each panel with the id to close through CloseWindow and then recomputes depths; this
	/// method does not take panels out of the list itself.
	/// </summary>
	public void RemovePanel(string _panelId)
	{
		FloatingPanel[] panels = floatingPanels.Where((FloatingPanel panel) => panel.PanelId == _panelId).ToArray();
		foreach (FloatingPanel floatingPanel in panels)
		{
			floatingPanel.CloseWindow();
		}
		UpdatePanelDepths();
	}

	public bool IsDraggingPanel()
	{
		foreach (FloatingPanel floatingPanel in floatingPanels)
		{
			if (floatingPanel.IsDraggingPanel)
			{
				return true;
			}
		}
		return false;
	}

	public void ClearCachedPanelPositions()
	{
		panelPositions = new Dictionary<string, FloatingPanelPosition>();
	}

	public void ClearCachedPanelPositionById(string id)
	{
		if (panelPositions.ContainsKey(id))
		{
			panelPositions.Remove(id);
		}
	}

	/// <summary>
	/// Only ids already in the cache are updated; others are ignored. The coordinates are rounded
	/// to whole units.
	/// </summary>
	public void UpdatePanelPos(string _panelId, float _panelX, float _panelY, bool _isFixed, UIAnchor.Side _anchor = UIAnchor.Side.TopLeft)
	{
		if (panelPositions.ContainsKey(_panelId))
		{
			FloatingPanelPosition floatingPanelPosition = panelPositions[_panelId];
			floatingPanelPosition.PanelPosition.x = Mathf.Round(_panelX);
			floatingPanelPosition.PanelPosition.y = Mathf.Round(_panelY);
			floatingPanelPosition.IsFixed = _isFixed;
			// A change of anchor moves each matching panel under the new anchor object; its local
			// position is left as it is.
			if (floatingPanelPosition.PanelAnchor != _anchor)
			{
				GameObject panelAnchor = GetPanelAnchor(_anchor);
				FloatingPanel[] panels = floatingPanels.Where((FloatingPanel panel) => panel.PanelId == _panelId).ToArray();
				foreach (FloatingPanel floatingPanel in panels)
				{
					floatingPanel.transform.parent = panelAnchor.transform;
					floatingPanel.PanelAnchor = _anchor;
				}
			}
			floatingPanelPosition.PanelAnchor = _anchor;
		}
	}

	/// <summary>
	/// Returns the current slot and then moves it 20 right and 20 down. From y -100 this gives
	/// eleven slots down to -300; the next step goes past -300 and wraps to (100,-100).
	/// </summary>
	private FloatingPanelPosition GetNextPanelPosition()
	{
		FloatingPanelPosition floatingPanelPosition = new FloatingPanelPosition(NextPanelPosition);
		NextPanelPosition.PanelPosition.x = NextPanelPosition.PanelPosition.x + 20f;
		NextPanelPosition.PanelPosition.y = NextPanelPosition.PanelPosition.y - 20f;
		if (NextPanelPosition.PanelPosition.y < -300f)
		{
			NextPanelPosition.PanelPosition.x = 100f;
			NextPanelPosition.PanelPosition.y = -100f;
		}
		return floatingPanelPosition;
	}

	public void UpdatePanelDepths()
	{
		int depth = 0;
		// Walks from the back of the list, so with three panels the back panel gets depth index 0
		// and the front panel gets index 2.
		for (int i = floatingPanels.Count - 1; i >= 0; i--)
		{
			floatingPanels[i].UpdateDepth(depth);
			depth++;
		}
	}

	public void PopToFront(FloatingPanel _panel)
	{
		floatingPanels.Remove(_panel);
		floatingPanels.Insert(0, _panel);
		UpdatePanelDepths();
	}

	public FloatingPanel GetMouseOverPanel(Vector3 _mousePosition)
	{
		foreach (FloatingPanel floatingPanel in floatingPanels)
		{
			if (floatingPanel.IsMouseOverPanel(_mousePosition))
			{
				return floatingPanel;
			}
		}
		return null;
	}

	public List<FloatingPanel> GetAllMouseOverPanels(Vector3 _mousePosition)
	{
		List<FloatingPanel> list = new List<FloatingPanel>();
		foreach (FloatingPanel floatingPanel in floatingPanels)
		{
			if (floatingPanel.IsMouseOverPanel(_mousePosition))
			{
				list.Add(floatingPanel);
			}
		}
		return list;
	}

	/// <summary>
	/// The backpack and the current character panel are always saved. Other panels are saved only
	/// when they are not fixed and were opened this session.
	/// </summary>
	private bool ShouldSavePosition(string panelId, FloatingPanelPosition panelEntry)
	{
		if (panelId == "PlayerBackpack" || panelId == GetCharacterPanelId())
		{
			return true;
		}
		if (panelEntry.IsFixed)
		{
			return false;
		}
		if (!panelEntry.WasOpened)
		{
			return false;
		}
		return true;
	}

	public void SaveFloatingPanelLayout()
	{
		FloatingPanelXMLContainer floatingPanelXMLContainer = new FloatingPanelXMLContainer();
		foreach (KeyValuePair<string, FloatingPanelPosition> item in panelPositions)
		{
			if (ShouldSavePosition(item.Key, item.Value))
			{
				FloatingPanel floatingPanel = floatingPanels.FirstOrDefault((FloatingPanel c) => c.PanelId == item.Key);
				FloatingPanelXMLData panelData = new FloatingPanelXMLData
				{
					PanelId = item.Key,
					PanelAnchor = item.Value.PanelAnchor,
					PanelPosX = (int)item.Value.PanelPosition.x,
					PanelPosY = (int)item.Value.PanelPosition.y,
					PanelOpen = (floatingPanel != null),
					PanelData = ((floatingPanel != null) ? floatingPanel.GetPanelSaveData() : null)
				};
				floatingPanelXMLContainer.FloatingPanels.Add(panelData);
			}
		}
		floatingPanelXMLContainer.Write();
	}

	public void LoadFloatingPanelLayout()
	{
		FloatingPanelXMLContainer floatingPanelXMLContainer = FloatingPanelXMLContainer.Read();
		foreach (FloatingPanelXMLData floatingPanel in floatingPanelXMLContainer.FloatingPanels)
		{
			// Loaded entries have WasOpened false, so a panel that is not opened again before the
			// next save is left out of that save unless it is the backpack or character panel.
			panelPositions[floatingPanel.PanelId] = new FloatingPanelPosition
			{
				PanelAnchor = floatingPanel.PanelAnchor,
				PanelPosition = new Vector2(floatingPanel.PanelPosX, floatingPanel.PanelPosY)
			};
			if (!floatingPanel.PanelId.StartsWith("UnitFrame") || floatingPanel.PanelData == null)
			{
				continue;
			}
			// The unit-frame data is "id;name"; for example "42;Wolf" reopens panel "UnitFrame42"
			// at the position just cached and labels it "Wolf". A non-numeric id is skipped.
			string[] parts = floatingPanel.PanelData.Split(';');
			if (parts != null && parts.Length >= 2)
			{
				ulong unitId = 0uL;
				if (ulong.TryParse(parts[0], out unitId))
				{
					UnitFramePanel unitFramePanel = (UnitFramePanel)AddPanel(Instance.UnitFramePrefab, "UnitFrame" + unitId);
					unitFramePanel.Initialize(unitId, false);
					unitFramePanel.NameLabel.text = parts[1];
				}
			}
		}
	}
}

/*
 * Screen-space panel that floats above one world object, showing its name, title, faction and
 * status icons, a quick-key badge, stacked chat lines and short-lived combat messages.
 * CreateOverheadPanel instantiates the prefab, sets the anchor and owner, then calls Initialize.
 * Initialize must run before Update, because it caches the labels and the tween list that later
 * code indexes. Each frame, Update projects the owner's anchor onto the screen, refreshes name
 * visibility, releases at most one queued combat message, restacks chat when the label offset
 * changes and swaps icons when faction or status changes. Static fields hold name options shared
 * by every panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class OverheadPanel : MonoBehaviour
{	
	[System.Serializable]
	public class IconEntry
	{
		public string Name;
		public string Sprite;
	}

	/// <summary>
	/// Lookup tables matched by Name against the owner's faction and status strings; Sprite names a
	/// sprite in the icon's atlas.
	/// </summary>
	public IconEntry[] FactionIcons;
	public IconEntry[] StatusIcons;
	public int MaxChatLines = 5;

	/// <summary>
	/// Bit flags that can be combined; GetOptionsString and ShouldAlwaysShowDisplayName test each
	/// bit separately.
	/// </summary>
	[System.FlagsAttribute]
	public enum ShowNamesOptionsEnum
	{
		ShowOtherPlayers = 1,
		ShowNPCs = 2,
		ShowSelf = 4
	}
		
	public static bool ShowTargetQuickKeys = true;
	public static OverheadPanel.ShowNamesOptionsEnum ShowNamesOptions = ShowNamesOptionsEnum.ShowOtherPlayers;
	public static bool AllNames = true;
	public static int OverheadChatSize = 16;
	
	public Transform WorldAnchor = null;
	
	DynamicObject owner = null;
	public DynamicObject Owner
	{
		get { return owner; }
		set
		{ 
			// Also caches the owner as a DestructibleInstance, which is null when the owner is
			// some other DynamicObject type.
			destructibleOwner = value as DestructibleInstance;
			owner = value;
		}
	}
	public Transform OwnerTrans
	{
		get 
		{ 
			// Prefers a child named Model so the status bars follow the model, and falls back to
			// the owner's own transform.
			Transform trans = Owner.transform.Find("Model");
			if (trans == null)
			{
				trans = Owner.transform;
			}			
			
			return trans;
		}
	}
	
	public Transform IconParent = null;
	public UISprite FactionIconSprite = null;
	public UISprite StatusIconSprite = null;
	public GameObject QuickKeyUI = null;
	public MobileStatusBars StatusBars = null;
	
	/// <summary>
	/// Last frame's visibility state, which UpdateDisplayNameVisibility compares against to detect
	/// transitions.
	/// </summary>
	bool offScreen = true;
	bool alwaysShowDisplayName = true;
	UILabel displayNameLabel = null;
	UILabel titleLabel = null;
	
	/// <summary>
	/// The newest chat line sits at index 0, and RepositionChatElements stacks the lines upward in
	/// that order.
	/// </summary>
	List<GameObject> chatLabelElements = new List<GameObject>();
	/// <summary>
	/// Index 0 is the display name and index 1 the title, from the order in Initialize;
	/// CalculateChatYOffset relies on these positions.
	/// </summary>
	List<TweenAlpha> tweenComps = new List<TweenAlpha>();
	
	Queue<string> combatMessageQueue = new Queue<string>();
	/// <summary>
	/// Minimum seconds between combat messages on this panel; nextCombatMessage holds the earliest
	/// time the next one may appear.
	/// </summary>
	float c_combatMessageDelay = 0.25f;	
	float nextCombatMessage = 0.0f;
	
	float chatYOffset = 1.3f;
	
	string lastFaction = null;	
	string lastStatus = null;
	
	DestructibleInstance destructibleOwner = null;
	
	public static OverheadPanel CreateOverheadPanel(DynamicObject _parent, Transform _anchor)
	{
    	OverheadPanel panel = NGUITools.AddChild(GameObjectSingleton<ApplicationController>.Instance.GameUI.OverheadPanelParent, GameObjectSingleton<ApplicationController>.Instance.GameUI.ObjectOverheadPanelPrefab).GetComponent<OverheadPanel>();
		
		panel.WorldAnchor = _anchor;
		panel.Owner = _parent;
		panel.Initialize();
		
		return panel;
	}
	
	public static string GetOptionsString()
	{
		var str = "All Names Filter: ";
		// Example: with ShowSelf and ShowNPCs set, the text reads All Names Filter: Self, Npcs
		// once the trailing comma is trimmed.
		if ((ShowNamesOptions & ShowNamesOptionsEnum.ShowSelf) == ShowNamesOptionsEnum.ShowSelf)
		{
			str += "Self, ";
		}
		if ((ShowNamesOptions & ShowNamesOptionsEnum.ShowOtherPlayers) == ShowNamesOptionsEnum.ShowOtherPlayers)
		{
			str += "Players, ";
		}
		if ((ShowNamesOptions & ShowNamesOptionsEnum.ShowNPCs) == ShowNamesOptionsEnum.ShowNPCs)
		{
			str += "Npcs, ";
		}
		
		if (str.EndsWith(", "))
		{
			str = str.Remove(str.Length - 2);
		}
		
		var action = InputController.Instance.KeyMappings.FirstOrDefault(item => item.id == "ToggleAllNamesAction");
		
		str += " (" + action.KeyString + (AllNames ? " to disable" : " to enable") + "\"All Names\")";
		
		return str;
	}
		
	public void Initialize()
	{
		StatusBars =  GetComponentsInChildren<MobileStatusBars>(true).First();
		StatusBars.Owner = Owner;
		destructibleOwner = Owner as DestructibleInstance;
		
		gameObject.name = "OverheadPanel" + Owner.ObjectId;
		displayNameLabel = transform.Find("DisplayName").GetComponent<UILabel>();	
		tweenComps.Add(displayNameLabel.GetComponent<TweenAlpha>());
		
		titleLabel = transform.Find("Title").GetComponent<UILabel>();
		tweenComps.Add(titleLabel.GetComponent<TweenAlpha>());

		tweenComps.Add(FactionIconSprite.GetComponent<TweenAlpha>());
		tweenComps.Add(StatusIconSprite.GetComponent<TweenAlpha>());
		// Every element starts fully opaque with its tween stopped; the forced visibility update
		// below decides whether a fade begins.
		foreach (var comp in tweenComps)
		{			
			comp.value = 1.0f;
			comp.enabled = false;
		}

		UpdateDisplayNameVisibility(true);
		FactionIconSprite.gameObject.SetActive(false);
		StatusIconSprite.gameObject.SetActive(false);
	}

	public void UpdateMobileStatusAppearance()
	{
		StatusBars.UpdateAppearance();
	}

	void OnDestroy()
	{
		chatLabelElements.Clear();
		tweenComps.Clear();
		combatMessageQueue.Clear();
		
		ClearQuickKey();
	}
	
	void Update()
	{
		WorldAnchor = destructibleOwner.OverheadAnchor;
		
		//-- set our position
		if (WorldAnchor != null)
		{
			Vector3 point = Camera.main.WorldToScreenPoint(WorldAnchor.position);
			
			// A negative z means the anchor is behind the camera, so the panel is parked at a
			// fixed local position instead of at the projected point.
			if (point.z < 0)
			{
				transform.localPosition = new Vector3(0, 100, 0);
			}
			else
			{
				point = new Vector3(Mathf.Floor(point.x), Mathf.Floor(point.y));

				float uiScale = Mathf.Max(0.001f, GameObjectSingleton<ApplicationController>.Instance.GameUI.UIScale);
				// Turns a screen pixel, measured up from the bottom, into an offset down from the
				// top; with a 1080 pixel screen, a point at y 800 and a scale of 1, y is -280.
				var y = -(Screen.height - point.y) * uiScale;
				transform.localPosition = new Vector3(point.x * uiScale, y);

				if (StatusBars != null)
				{
					Vector3 pointTarget= Camera.main.WorldToScreenPoint(OwnerTrans.position);
					// The bars sit 25 pixels below the model's screen point and are written
					// relative to this panel, because they are its child.
					y = -(Screen.height - pointTarget.y + 25) * uiScale;
					StatusBars.transform.localPosition = new Vector3(pointTarget.x * uiScale, y) - this.transform.localPosition;
				}
			}
		}
		
		UpdateQuickKeyPosition();
				
		//-- our display name visibility
		UpdateDisplayNameVisibility();

		// Manage combat messages
		if (Time.time >= nextCombatMessage && combatMessageQueue.Count > 0 )
		{
			DoCombatMessage(combatMessageQueue.Dequeue());
		}
		
		var newChatYOffset = CalculateChatYOffset();
		if (newChatYOffset != chatYOffset)
		{
			chatYOffset = newChatYOffset;
			RepositionChatElements();
		}
		
		if (destructibleOwner != null)
		{
			string faction = destructibleOwner.GetObjectProperty<string>("Faction");
			// Icons are recomputed only when the faction changes; a null faction leaves the
			// current icon as it is.
			if (faction != null && faction != lastFaction)
			{
				lastFaction = faction;
				var item = FactionIcons.FirstOrDefault(item2 => item2.Name == faction);
				if (item != null)
				{
					// An entry whose sprite is missing from the atlas leaves the icon unchanged.
					if (FactionIconSprite.atlas.GetSprite(item.Sprite) != null)
					{
						FactionIconSprite.spriteName = item.Sprite;
						FactionIconSprite.gameObject.SetActive(true);
					}
				}
				else
				{
					FactionIconSprite.gameObject.SetActive(false);
				}								
				RepositionIcons();
			}

			var mInstance = destructibleOwner as MobileInstance;
			if (mInstance != null)
			{
				string statusType = null;
				var statusOverride = mInstance.StatusIconOverride;
				// A non-empty override takes precedence over the conflict status that the local
				// player computes.
				if (statusOverride != null && statusOverride != "")
				{
					statusType = mInstance.StatusIconOverride;
				}
				else
				{
					statusType = GameObjectSingleton<ApplicationController>.Instance.Player.GetConflictStatus(mInstance);
				}
				
				// This branch is also reached when the status becomes null, which hides the icon.
				if (statusType != lastStatus)
				{					
					lastStatus = statusType;				
					IconEntry item = null;
					
					if (statusType != null)
					{
						item = StatusIcons.FirstOrDefault(item2 => item2.Name == statusType);
					}
					
					if (item != null)
					{
						var spriteInfo = StatusIconSprite.atlas.GetSprite(item.Sprite);
						if (spriteInfo != null)
						{
							// Keeps the sprite's aspect ratio by fitting the height to the current
							// width; a 64 by 32 sprite on a 40-wide widget gives a height of 20.
							float srcRatio = (float)spriteInfo.height/(float)spriteInfo.width;
							if ((float)StatusIconSprite.height/(float)StatusIconSprite.width != srcRatio)
							{
								StatusIconSprite.height = (int)(StatusIconSprite.width * srcRatio);
							}

							StatusIconSprite.spriteName = item.Sprite;
							StatusIconSprite.gameObject.SetActive(true);
						}
					}
					else
					{
						StatusIconSprite.gameObject.SetActive(false);
					}					

					RepositionIcons();
				}
			}
		}
	}
	
	public void UpdateDisplayNameVisibility(bool _force = false)
	{
		var showLabels = ShouldAlwaysShowDisplayName();
		var currentOffScreen = Owner.IsOffScreen();
		
		// When off screen, force alwaysShow    
		if (currentOffScreen)
		{
			showLabels = true;
		}
		
		// If labels should show and the call is forced or they were hidden last frame, every
		// element snaps to full alpha and its tween stops.
		if ((_force || !alwaysShowDisplayName) && showLabels )
		{			
			foreach (var comp in tweenComps)
			{			
				comp.value = 1.0f;
				comp.enabled = false;
			}
		}
		else if ( _force || alwaysShowDisplayName )
		{	    
			// If labels should not show and the call is forced or they showed last frame, each
			// tween restarts from full alpha and runs for 0.25 seconds.
			if (!showLabels)
	        {
				float delay = 0.0f;
				bool comingOnScreen = offScreen == true && currentOffScreen == false;
				// Forced updates and owners just coming back on screen wait 3 seconds before the
				// tween starts.
				if (_force || comingOnScreen)
				{
					delay = 3.0f;
				}

				// Alpha me on screen
				foreach (var comp in tweenComps)
				{
	            	comp.value = 1.0f; 
					comp.delay = delay;
	            	comp.duration = 0.25f;
	            	comp.enabled = true; 
	            	comp.Reset();
				}
			}
		}
		
		// Stored only after the checks above, which depend on last frame's values.
		alwaysShowDisplayName = showLabels;
		offScreen = currentOffScreen;
	}
	
	public float CalculateChatYOffset()
	{
		// Starts at -16 and adds 20 for each visible label; with both the name and the title
		// showing, the offset is 24.
		float offset = -16.0f;
		
		var labelVisible = displayNameLabel.text != "" && tweenComps[0].value > 0;
		if (labelVisible)
		{
			offset += 20;
		}
		
		labelVisible = titleLabel.text != "" && tweenComps[1].value > 0;
		if (labelVisible)
		{
			offset += 20;
		}
		
		return offset;
	}
		
	public void UpdateQuickKeyPosition()
	{
		// Gives 15 with no name, 45 with a name and 65 with a name and a title; the title counts
		// only when the name is visible.
		float offset = 15.0f;
		var labelVisible = displayNameLabel.text != "" && displayNameLabel.alpha > 0;
		if (labelVisible)
		{
			offset += 30.0f;
			if (titleLabel.text != "")
			{
				offset += 20.0f;
			}						
		}
						
		QuickKeyUI.transform.localPosition = new Vector3(0, offset, 0);		
	}
	
	public void RepositionChatElements()
	{
		// Each line moves up by its label height plus 5; with an offset of 24 and 20 pixel labels,
		// the newest line sits at 49 and the next at 74.
		float yPos = chatYOffset;
		for (int i = 0; i < chatLabelElements.Count; ++i)
		{
			var label = chatLabelElements[i].GetComponent<UILabel>();			
			yPos += label.height + 5;
			chatLabelElements[i].transform.localPosition = new Vector3(0, yPos, 0);
		}
	}
	
	public void RepositionIcons()
	{
		if (StatusIconSprite.gameObject.activeInHierarchy)
		{
			if (FactionIconSprite.gameObject.activeInHierarchy)
			{
				// The status icon moves right by 30 to sit beside a visible faction icon, and
				// takes x 0 when it is alone.
				StatusIconSprite.transform.localPosition = new Vector3(30, StatusIconSprite.transform.localPosition.y, StatusIconSprite.transform.localPosition.z);
			}
			else
			{
				StatusIconSprite.transform.localPosition = new Vector3(0, StatusIconSprite.transform.localPosition.y, StatusIconSprite.transform.localPosition.z);
			}
		}			
	}
	
	public void SetDisplayName(string _displayName)
	{
		if (_displayName == "")
		{
			displayNameLabel.gameObject.SetActive(false);
		}
		else
		{
			displayNameLabel.gameObject.SetActive(true);
			displayNameLabel.text = _displayName;
		}
		// Places the icon group at the label's right edge, half its width times its scale plus
		// 0.1; this runs even when the name is cleared.
		IconParent.transform.localPosition = new Vector3((displayNameLabel.width/2) * displayNameLabel.transform.localScale.x + .1f, IconParent.transform.localPosition.y, IconParent.transform.localPosition.z);
	}
	
	public void SetTitle(string _title)
	{
		titleLabel.text = _title;
		if(_title != "")
		{
			// Update later replaces chatYOffset with the result of CalculateChatYOffset and
			// restacks the chat whenever the two differ.
			chatYOffset = 23;
			displayNameLabel.transform.localPosition = new Vector3(displayNameLabel.transform.localPosition.x,20,0);
			IconParent.transform.localPosition = new Vector3(IconParent.transform.localPosition.x, 27f, 0f);
		}
		else
		{
			chatYOffset = 13;
			displayNameLabel.transform.localPosition = new Vector3(displayNameLabel.transform.localPosition.x,0,0);
			IconParent.transform.localPosition = new Vector3(IconParent.transform.localPosition.x, 0f, 0f);
		}
	}
	
	public void OnChatArrived(string chatStr)
	{
		if (chatStr == null || chatStr == "")
			return;
		
		// At capacity, the oldest line, kept last, is destroyed before the new one goes in at the
		// front.
		if (chatLabelElements.Count >= MaxChatLines)
		{
			Destroy(chatLabelElements[chatLabelElements.Count - 1]);
			chatLabelElements.RemoveAt(chatLabelElements.Count - 1);
		}
		
		chatLabelElements.Insert(0, GetNewChatLabelWidget(chatStr));
		RepositionChatElements();
	}
	
	public void OnCombatMessageArrived(string messageStr)
	{
		// Shown at once if the spacing delay has passed; otherwise queued for Update to release in
		// order.
		if (Time.time >= nextCombatMessage)
		{
			DoCombatMessage(messageStr);
		}
		else
		{
			// Queue the message for later
			combatMessageQueue.Enqueue(messageStr);
		}
	}
	
	public void SetQuickKey(InputController.KeyMapping _key, Color _color)
	{
		if (QuickKeyUI != null)
		{
			// With quick keys hidden, the badge is left as it is.
			if(ShowTargetQuickKeys)
			{
				QuickKeyUI.SetActive(true);
				//-- set the color
				Transform glow = QuickKeyUI.transform.Find("Glow");
				if (glow != null)
				{
					glow.GetComponent<UISprite>().color = _color;
				}
				//-- set the key label
				Transform keyLabel = QuickKeyUI.transform.Find("Key");
				if (keyLabel != null)
				{
					keyLabel.GetComponent<UILabel>().text = _key.KeyString;
				}
			}
		}
	}
	
	public void ClearQuickKey()
	{
		if (QuickKeyUI != null && QuickKeyUI.activeInHierarchy)
		{
			QuickKeyUI.SetActive(false);
		}
	}
	
	void DoCombatMessage(string messageStr)
	{
		GameObject combatMessageWidget = Instantiate(GameObjectSingleton<ApplicationController>.Instance.GameUI.OverheadCombatElementPrefab) as GameObject;
		combatMessageWidget.layer = this.gameObject.layer;
		combatMessageWidget.transform.parent = this.transform;
		combatMessageWidget.transform.localRotation = Quaternion.identity;		
		
		var combatLabel = combatMessageWidget.GetComponent<UILabel>();
		combatLabel.text = messageStr;
		
		// The vertical position is half the status bars' local y plus a random 0 to 33; x is
		// random between -15 and 18, and z is -1.
		float yOffset = (-StatusBars.transform.localPosition.y/2);	
		float xPos = Random.value*33-15.0f;
		float yPos = -yOffset + Random.value*33-.15f;
		float zPos = -1.0f;
		combatLabel.transform.localPosition = new Vector3(xPos, yPos, zPos);
		// Restarts the spacing window, whether the message came in directly or from the queue.
		nextCombatMessage = Time.time + c_combatMessageDelay;
	}
	
	public void OnMobileStatusChanged()
	{
		if (StatusBars != null )
		{
			StatusBars.RefreshBars();
		}
	}
	
	public void SetStatBarsEnabled(bool isEnabled)
	{
		if (StatusBars != null)
		{
			StatusBars.gameObject.SetActive(isEnabled);
		}
	}
		
	public void HandleMouseEnter()
	{
		if (Owner != null)
		{
			Owner.HandleMouseEnter();
		}
	}
	
	public void HandleMouseExit()
	{
		if (Owner != null)
		{
			Owner.HandleMouseExit();
		}
	}
	
	public void HandleMouseUp()
	{
		if (Owner != null)
		{
			Owner.HandleMouseUp();
		}
	}
	
	GameObject GetNewChatLabelWidget(string chatStr)
	{
		GameObject temp = Instantiate((GameObject)GameObjectSingleton<ApplicationController>.Instance.GameUI.OverheadChatElementPrefab) as GameObject;
		temp.layer = this.gameObject.layer;
		temp.transform.parent = this.transform;
		temp.transform.localPosition = Vector3.zero;
		temp.transform.localRotation = Quaternion.identity;
		temp.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
		
		UILabel chatLabel = temp.GetComponent<UILabel>();			
		chatLabel.text = chatStr;
		chatLabel.fontSize = OverheadChatSize;

		var tween = temp.GetComponent<TweenAlpha>();
		tween.value = 1.0f;
		// Each chat label starts fully opaque, and its alpha tween starts right away.
		tween.Reset();
		tween.enabled = true;
		return temp;
	}
	
	/// <summary>
	/// check our display state
	/// </summary>	
	bool ShouldAlwaysShowDisplayName()
	{
		// Rules in priority order: a dead mobile never shows, then mouse-over, then the
		// show-all-names action, then the All Names filter by kind of mobile.
		if (destructibleOwner is MobileInstance && (destructibleOwner as MobileInstance).IsDead)
		{
			return false;
		}
		
		if (Owner != null && Owner.IsMouseOver)
		{			
			return true;
		}

		if (ShowAllNamesAction.IsActive)
		{
			return true;
		}
				
		if (destructibleOwner is MobileInstance)
		{
			MobileInstance mobile = destructibleOwner as MobileInstance;					
			if (AllNames)
			{
				// Self, other players and NPCs each need their own flag; owners that are not
				// mobiles show only through mouse-over or the show-all action.
				if(mobile.IsLocalPlayer && (ShowNamesOptions & OverheadPanel.ShowNamesOptionsEnum.ShowSelf) == ShowNamesOptionsEnum.ShowSelf)
				{
					return true;	
				}				
				if(!mobile.IsLocalPlayer && mobile.IsPlayer && (ShowNamesOptions & OverheadPanel.ShowNamesOptionsEnum.ShowOtherPlayers) == ShowNamesOptionsEnum.ShowOtherPlayers)
				{
					return true;	
				}				
				if (!mobile.IsPlayer && (ShowNamesOptions & OverheadPanel.ShowNamesOptionsEnum.ShowNPCs) == ShowNamesOptionsEnum.ShowNPCs)
				{
					return true;					
				}
			}
		}
		
		return false;
	}
}

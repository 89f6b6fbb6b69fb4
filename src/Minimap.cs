/*
 * Draws a rotating minimap: it finds the minimap camera when it can, then places the player
 * indicator and compass each frame. It keeps one marker sprite and one off-screen tracking arrow
 * for each visible map icon. UpdateMarkers rebuilds both sets of objects from MapIconEntry items,
 * then UpdateMarkerPositions shows either the marker inside the radius or the arrow pointing
 * toward it, using playerPos2 from the last Update. Map tiles load on messenger events, are cached
 * by level name, and are hidden rather than destroyed. The rotation lock is read from PlayerPrefs
 * in Start and shared with MinimapLockButton through the static Instance.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Util;

public class Minimap : MonoBehaviour {
	/// <summary>
	/// Pairs a sprite with the atlas that holds it, so later markers with the same sprite name skip
	/// the atlas search.
	/// </summary>
	private class MapSpriteCacheEntry
	{
		public UISpriteData sprite;
		public UIAtlas atlas;

		public MapSpriteCacheEntry(UIAtlas atlas, UISpriteData sprite)
		{
			this.sprite = sprite;
			this.atlas = atlas;
		}
	}

	public class MinimapMarkerInfo
	{
		public GameObject TrackingArrow;
		public GameObject Marker;
		public MapIconEntry IconEntry;
	}

	/// <summary>
	/// Set in Awake; other components such as MinimapLockButton reach the minimap through it.
	/// </summary>
	public static Minimap Instance;
	public GameObject PlayerIndicator;
	/// <summary>
	/// When true the map stays at a fixed -45 degree rotation; when false it follows the camera's
	/// yaw.
	/// </summary>
	public bool RotationLocked = true;
	public Transform CompassFrame;
	public UIImageButton MapButton;

	public float MinZoom = 20f;
	public float MaxZoom = 50f;
	public float ZoomIncrement = 10f;

	public bool UseMinimapTrackingIcons = false;
	public GameObject TrackingIconPrefab;
	public GameObject MarkerParent;

	private int _originalCameraMask;
	private Vector2 playerPos2;
	private Camera minimapCamera;
	private ToggleMapWindowAction toggleMapAction = new ToggleMapWindowAction();
	/// <summary>
	/// The position in this list matches the number in each marker's "IconN" name, which
	/// OnMarkerEnter parses back.
	/// </summary>
	private List<MinimapMarkerInfo> markerInfo = new List<MinimapMarkerInfo>();
	private Dictionary<string, MapSpriteCacheEntry> mapSpriteCache = new Dictionary<string, MapSpriteCacheEntry>();
	
	/// <summary>
	/// Loaded map tiles by level name; an entry is added only after its asynchronous load succeeds.
	/// </summary>
	Dictionary<string, GameObject> _mapTileDictionary;
	GameObject _prefabToLoad;
	void Awake()
	{
		Instance = this;
	}

	public void Start() {
		Messenger<string>.AddListener("load map tile", OnMapTileLoaded);
		Messenger<string>.AddListener("destroy map tile", OnMapTileDestroyed);

		bool isLocked = true;
		if (PlayerPrefs.HasKey("MinimapLock"))
		{
			// MinimapLockButton stores 1 for locked and 0 for unlocked.
			isLocked = PlayerPrefs.GetInt("MinimapLock") == 1 ? true : false;
		}
		Minimap.Instance.RotationLocked = isLocked;

		
		//the player indicator is disabled by default so it doesn't get turned on before the player gets loaded,
		//and then the Update() function gets called and throws a null reference exception.  Now that we are
		//done with Start(), we can safely turn it on.
		if(PlayerIndicator != null)
		{
			PlayerIndicator.SetActive(true);
		}
		
		_mapTileDictionary = new Dictionary<string, GameObject>();
	}

	public void Update() {
		// The camera lives under the InputController, which may not exist yet, so the lookup is
		// retried every frame until it succeeds.
		if (minimapCamera == null && InputController.Instance != null)
		{
			Transform minimapCam = InputController.Instance.transform.Find("MinimapCamera");
			if (minimapCam != null)
			{
				minimapCamera = minimapCam.GetComponent<Camera>();
				_originalCameraMask = minimapCamera.cullingMask;
				
				var currMap = 
					GameObjectSingleton<ApplicationController>.Instance.MapName;
				if(currMap == "NewCelador" || currMap == "Catacombs" || currMap == "Contempt" ||
				   currMap == "Corruption" || currMap == "Deception" || currMap == "Founders" || 
				   currMap == "Limbo" || currMap == "Ruin")
				{
					// For the listed maps the camera renders only the two minimap layers; the
					// previous mask is kept in _originalCameraMask.
					minimapCamera.cullingMask = 1 << LayerMask.NameToLayer("MinimapInclude") | 1<<LayerMask.NameToLayer("MinimapBuildings");
				}
			}
		}
		
		// Update player token position and rotation
		LocalPlayer player = GameObjectSingleton<ApplicationController>.Instance.Player;
		if(PlayerIndicator != null && player)
		{
			// Stored in server coordinates so UpdateMarkerPositions can subtract it from marker
			// locations.
			playerPos2 = 
				UnityUtil.CreateFromVec2(
					UnityUtil.ConvertToServerPos2(player.transform.localPosition));

			float rotationAngle = -45.0f;

			if (!RotationLocked)
			{
				rotationAngle = InputController.Instance.CameraRotator.transform.eulerAngles.y;
			}
			
			// The indicator counter-rotates by the player's yaw relative to the map: a map angle
			// of -45 and a yaw of 90 give -135.
			Vector3 iconRot = new Vector3(0f, 0f, rotationAngle - player.transform.eulerAngles.y);
			PlayerIndicator.transform.eulerAngles = iconRot;

			iconRot = new Vector3(0f, 0f, rotationAngle);
			CompassFrame.transform.eulerAngles = iconRot;
		}

		// Keeps the map button pressed while the map window is open, even when it was opened by
		// other means.
		MapButton.forcePressed = toggleMapAction.IsActive;
	}
	
	public void UpdateMarkers(MapIconEntry[] _entries)
	{
		// Clear out the current list
		foreach (var info in markerInfo)
		{
			Destroy(info.Marker);
			Destroy(info.TrackingArrow);
		}

		markerInfo.Clear();

		// Add new entries
		int markerIndex = 0;
		foreach (var e in _entries)
		{
			if (e.MinimapVisibility)
			{
				MinimapMarkerInfo info = new MinimapMarkerInfo();
				info.Marker = CreateMarkerSprite(e, markerIndex);
				// An entry whose sprite is in no atlas is skipped without using up an index, so
				// names and list positions stay aligned.
				if (info.Marker == null)
				{
					continue;
				}
				info.TrackingArrow = CreateTrackingArrow(e, markerIndex);
				info.IconEntry = e;

				markerInfo.Add(info);
				++markerIndex;
			}
		}

		// Update all marker positions
		this.UpdateMarkerPositions();
	}

	public void UpdateMarkerPositions()
	{
		// Without a player there is no position to measure from, so every marker and arrow is
		// hidden.
		if (GameObjectSingleton<ApplicationController>.Instance.Player == null)
		{
			foreach (var info in markerInfo)
			{
				info.Marker.SetActive(false);
				info.TrackingArrow.SetActive(false);
			}
		}
		else if (minimapCamera != null)
		{
			// Converts world units to minimap pixels. At orthographicSize 20 the scalar is 5, so a
			// marker 10 units away sits 50 out, inside the 60 radius. One 15 units away lands at
			// 75 and switches to a tracking arrow.
			float scalar = 100f / minimapCamera.orthographicSize;
			float radius = 60;
			var rotationAngle = -45.0f;

			if (!RotationLocked)
			{
				rotationAngle = InputController.Instance.CameraRotator.transform.eulerAngles.y;
			}
			
			foreach (var info in markerInfo)
			{
				Vector2 offset = info.IconEntry.Location - playerPos2;
				offset = new Vector2(offset.x * scalar, offset.y * scalar);

				if (offset.magnitude > radius)
				{
					info.Marker.SetActive(false);
					info.TrackingArrow.SetActive(true);
					
					float angle = 0f;
					// Vector2.Angle is unsigned (0 to 180 from up), so the sign of x picks the
					// direction: an offset of (-1, 0) gives 90 and an arrow at rotationAngle + 90.
					if (offset.x < 0)
					{
						angle = Vector2.Angle(offset, new Vector2(0,1));
						angle = rotationAngle + angle;
					}
					else
					{
						angle = Vector2.Angle(offset, new Vector2(0,1));
						angle = rotationAngle - angle;
					}

					info.TrackingArrow.transform.eulerAngles = new Vector3(0,0, angle);
					
					// Resets the inner sprite's world rotation so the icon stays upright while its
					// parent arrow turns.
					info.TrackingArrow.transform.Find("Sprite").eulerAngles = Vector3.zero;

				}
				else 
				{
					info.Marker.SetActive(true);
					info.TrackingArrow.SetActive(false);

					// Rotating the offset by the map angle keeps markers aligned with the rotated
					// map.
					info.Marker.transform.localPosition = Quaternion.Euler(0, 0, rotationAngle) * offset;

				}
			}
		}
	}

	public void OnZoomInButtonClicked(GameObject _go)
	{
		// A smaller orthographic size shows less area, so zooming in subtracts the increment.
		AdjustZoom(-1f * ZoomIncrement);
	}

	public void OnZoomOutButtonClicked(GameObject _go)
	{
		AdjustZoom(ZoomIncrement);
	}

	public void OnMapButtonClicked(GameObject _go)
	{
		this.toggleMapAction.Execute();
	}

	#region Handling Marker ToolTips
	public void OnMarkerEnter(GameObject _go)
	{
		int index = 0;
		// Tracking arrows receive the event on their "Sprite" child, so the index comes from the
		// parent's name; Substring(4) drops the "Icon" prefix.
		if (_go.name == "Sprite")
		{
			int.TryParse(_go.transform.parent.name.Substring(4), out index);
		}
		else
		{
			int.TryParse(_go.name.Substring(4), out index);
		}

		// The bounds check ignores names whose index is no longer in the list after a rebuild.
		if (index >= 0 && index < markerInfo.Count)
		{
			Tooltip.ShowText(markerInfo[index].IconEntry.Tooltip, "", null);
		}
	}

	public void OnMarkerExit(GameObject _go)
	{
		Tooltip.ShowText("", "", null);
	}
	#endregion

	private void AdjustZoom(float _delta)
	{
		if (minimapCamera != null)
		{
			float zoom = minimapCamera.orthographicSize;
			// Clamped to MinZoom..MaxZoom, so 45 plus 10 becomes 50.
			minimapCamera.orthographicSize = Mathf.Clamp(zoom + _delta, MinZoom, MaxZoom);
		}
	}

	private GameObject CreateMarkerSprite(MapIconEntry _entry, int _markerIndex)
	{
		UIAtlas atlas = null;
		UISpriteData spriteData = null;
		
		//Check our cached sprites first
		if (mapSpriteCache.ContainsKey(_entry.SpriteName))
		{
			MapSpriteCacheEntry cacheEntry = mapSpriteCache[_entry.SpriteName];
			atlas = cacheEntry.atlas;
			spriteData = cacheEntry.sprite;
		}
		else
		{
			//If it's not cached, look in our libraries
			foreach (var lib in GameObjectSingleton<ApplicationController>.Instance.GameUI.AtlasLibrary)
			{
				if (lib.GetListOfSprites().Contains(_entry.SpriteName))
				{
					spriteData = lib.GetSprite(_entry.SpriteName);
					atlas = lib;
					mapSpriteCache.Add(_entry.SpriteName, new MapSpriteCacheEntry(atlas, spriteData));
					break;
				}
			}
		}

		// When no atlas has the sprite, this returns null and the caller skips the entry.
		if (spriteData != null)
		{
			// Create object and add components
			var iconObj = NGUITools.AddChild(this.MarkerParent);
			var iconBoxCollider = iconObj.AddComponent<BoxCollider>();
			iconBoxCollider.size = new Vector3(24, 24, 0.1f);
			var iconWidget = iconObj.AddComponent<UISprite>();
			iconWidget.depth = 10;
			iconWidget.width = 24;
			iconWidget.height = 24;

			// This name encodes the list index that OnMarkerEnter reads back.
			iconObj.name = "Icon" + _markerIndex;

			// Set atlas and sprite
			iconWidget.atlas = atlas;
			iconWidget.type = UIBasicSprite.Type.Simple;
			iconWidget.spriteName = _entry.SpriteName;

			//Tooltip stuff
			if (_entry.Tooltip != null && _entry.Tooltip != "")
			{
				var iconCollider = iconObj.AddComponent<BoxCollider>();
				var mouseOver = iconObj.AddComponent<UIButtonMessage>();
				mouseOver.target = this.gameObject;
				mouseOver.functionName = "OnMarkerEnter";
				mouseOver.trigger = UIButtonMessage.Trigger.OnMouseOver;

				var mouseOut = iconObj.AddComponent<UIButtonMessage>();
				mouseOut.target = this.gameObject;
				mouseOut.functionName = "OnMarkerExit";
				mouseOut.trigger = UIButtonMessage.Trigger.OnMouseOut;
			}

			return iconObj;
		}

		return null;
	}

	private GameObject CreateTrackingArrow(MapIconEntry _entry, int _markerIndex)
	{
		// Create object and add components
		var iconObj = NGUITools.AddChild(this.MarkerParent, this.TrackingIconPrefab);
		// Shares its marker's name so tooltips on the arrow resolve to the same entry.
		iconObj.name = "Icon" + _markerIndex;

		var spriteObj = iconObj.transform.Find("Sprite");
			
		// If using other frames, modify the tracking icon appropriately
		if (this.UseMinimapTrackingIcons)
		{
			var iconWidget = spriteObj.GetComponent<UISprite>();
			iconWidget.color = Color.white;

			// Set atlas and sprite
			iconWidget.spriteName = _entry.SpriteName;
			iconWidget.height = 20;
			iconWidget.width = 20;
		}
			
		//Tooltip stuff
		if (_entry.Tooltip != null && _entry.Tooltip != "")
		{
			var mouseOver = spriteObj.gameObject.AddComponent<UIButtonMessage>();
			mouseOver.target = this.gameObject;
			mouseOver.functionName = "OnMarkerEnter";
			mouseOver.trigger = UIButtonMessage.Trigger.OnMouseOver;

			var mouseOut = spriteObj.gameObject.AddComponent<UIButtonMessage>();
			mouseOut.target = this.gameObject;
			mouseOut.functionName = "OnMarkerExit";
			mouseOut.trigger = UIButtonMessage.Trigger.OnMouseOut;
		}

		return iconObj;
	}
	/// <summary>
	/// A level already loaded is simply reactivated; otherwise its prefab is loaded asynchronously.
	/// </summary>
	private void OnMapTileLoaded(string levelName){
		if(!_mapTileDictionary.ContainsKey(levelName)){
			StartCoroutine(LoadPrefabAsync(levelName));
		}else{
			_mapTileDictionary[levelName].SetActive(true);
		}
	}
	System.Collections.IEnumerator LoadPrefabAsync(string levelName)
	{
		//load prefab and put it in a dictionary
		ResourceRequest rq = Resources.LoadAsync<GameObject>("Prefabs/Minimaps/"+GameObjectSingleton<ApplicationController>.Instance.MapName+"Maps/"+levelName+"/"+levelName+"Minimap");
		while(!rq.isDone){
			yield return new WaitForEndOfFrame();
		}
		
		if(rq.asset != null)
		{
			// The tile is placed 20 units below the origin.
			_prefabToLoad = Instantiate((rq.asset as GameObject), Vector3.down*20, Quaternion.identity) as GameObject;
			_mapTileDictionary.Add(levelName, _prefabToLoad);
		}
	}

	private void OnMapTileDestroyed(string levelName){
		// A tile that never finished loading is not in the dictionary and is skipped.
		GameObject tile;
		// A tile that never finished loading is not in the dictionary and is skipped.
		if (_mapTileDictionary.TryGetValue(levelName, out tile))
		{
			tile.SetActive(false);
		}
	}

	private void OnDestroy()
	{
		// Removing the listeners stops the messenger from calling into a destroyed component.
		Messenger<string>.RemoveListener("load map tile", OnMapTileLoaded);
		Messenger<string>.RemoveListener("destroy map tile", OnMapTileDestroyed);
	}
}

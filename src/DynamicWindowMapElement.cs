using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WindowEvents;
using UnityEngine;
/// <summary>
/// Map window element that places the map texture, optional sub-region overlays, static and dynamic
/// markers, and the player indicator. Marker positions use the map's server coordinates scaled into
/// element pixels.
/// </summary>
public class DynamicWindowMapElement : MonoBehaviour {

	/// <summary>
	/// Registry of live map elements. Start adds each one and OnDestroy removes it.
	/// </summary>
	public static List<DynamicWindowMapElement> Instances = new List<DynamicWindowMapElement>();

	public GameObject PlayerIndicator;
	public UITexture MapSprite;
	private int mapIndex;
	private float width;
	private float height;
	private bool shouldShowPlayer;
	private float relativeScale;
	[HideInInspector] public MapInfo MapInfo;
	
	private string mapName;
	private List<Texture2D> subMapTextures = new List<Texture2D>();
	private string selectableSubMap = null;
	private TweenColor curTweenColor = null;
	
	private List<MapIconEntry> staticMapIcons;
	private DynamicWindow parent;

	/// <summary>
	/// Element-space centre of the map. For example, a texture size of 512x512, an offset of (0,0)
	/// and a relativeScale of 0.78125 give (200,200). The y axis here grows downward, and callers
	/// flip it when they set localPosition.
	/// </summary>
	public Vector2 MapCenter => (MapInfo.MapTextureSize / 2 + MapInfo.MapOffset) * relativeScale;

	public virtual void Initialize(float _width, float _height, string _mapName, bool _showPlayer, bool _showDyanmicMarkers, List<MapIconEntry> _mapIcons, DynamicWindow _parent, int _depth, string[] _subMaps) {
		parent = _parent;
		width = _width;
		height = _height;
		staticMapIcons = _mapIcons;
		mapName = _mapName;

		var mapInfoName = mapName;
		// The MapInfo lookup uses the text before the first underscore, but the texture is still
		// loaded by the full name. So "x_full" shares x's texture size and offset.
		if (mapName.Contains("_full")) { //Since full versions of maps have the same texture size can just copy mapInfo
			mapInfoName = mapName.Split('_')[0];
		}
			
		var mapTexture = GameUI.GetMapTexture(mapName);

		MapInfo = GameObjectSingleton<ApplicationController>.Instance.GameUI.MapLibrary.FirstOrDefault(item => item.MapName == mapInfoName);

		if (MapInfo == null) {
			MapInfo = new MapInfo {MapName = mapInfoName, MapTextureSize = mapTexture != null ? new Vector2(mapTexture.width, mapTexture.height) : Vector2.zero};
		}

		// Set the map texture
		if (mapTexture != null) {
			// This scales the texture so that MapTextureSize.x fills _width. With _width 400, a
			// texture width of 1024 and MapTextureSize.x 512, newWidth is 800. newHeight keeps the
			// texture's aspect ratio.
			var newWidth = _width * (mapTexture.width / MapInfo.MapTextureSize.x);
			var newHeight = mapTexture.height * (newWidth / mapTexture.width);
				
			
			MapSprite.mainTexture = mapTexture;
			MapSprite.depth = _depth;
			
			var boxCollider = MapSprite.GetComponent<BoxCollider>();
			// The collider is centred at (w/2, -h/2), so it spans from the widget's top-left
			// corner downward.
			boxCollider.center = new Vector3(newWidth / 2, -newHeight / 2, 0);
			boxCollider.size = new Vector3(newWidth, newHeight, 0.1f);
			
			// This shifts an oversized texture so its MapTextureSize region stays centred. A
			// 1024-wide texture over a 512 size moves left by 256.
			MapSprite.transform.localPosition = new Vector3(-(mapTexture.width - MapInfo.MapTextureSize.x)/ 2, -(mapTexture.height - MapInfo.MapTextureSize.y) / 2);
			MapSprite.height = (int) newHeight;
			MapSprite.width = (int) newWidth;
			
			// Conversion from map-texture units to element pixels. For example, 400 / 512 =
			// 0.78125.
			relativeScale = _width / MapInfo.MapTextureSize.x;

		}

		// Get submap textures from the game UI library
		if (_subMaps != null) {
			var subTextures = new List<GameObject>();
			for (var i = 0; i < _subMaps.Length; i++) {
				GameObject newSubMap = null;
				var subtextureToAdd = GameUI.GetMapTexture(_subMaps[i] + "_subMap");
				if (subtextureToAdd != null) {
						
					subMapTextures.Add(subtextureToAdd);

					// Clone the main map texture
					newSubMap = Instantiate(MapSprite.gameObject, MapSprite.transform.parent);
					newSubMap.name = "SubMapTexture_" + _subMaps[i];
						

					// Set the subtexture properties		
					var newUiTexture = newSubMap.GetComponent<UITexture>();
					newUiTexture.mainTexture = subtextureToAdd;
					// Sub-maps start at the tween's "from" colour, so hovering fades them in from
					// the same look as the base map.
					newUiTexture.color = MapSprite.GetComponent<TweenColor>().from;
					// Sub-maps and the overlay draw one depth above the base map.
					newUiTexture.depth = MapSprite.depth + 1;
					subTextures.Add(newSubMap);
				}
			}
		}

		// Set the map overlay texture
		var overlayTexture = GameUI.GetMapTexture(mapName + "_overlay");
		if (overlayTexture != null) {

			var mapOverlay = Instantiate(MapSprite.gameObject, MapSprite.transform.parent);
			mapOverlay.name = "Overlay_" + mapName;


			var uiTexture = mapOverlay.GetComponent<UITexture>();
			uiTexture.mainTexture = overlayTexture;
			uiTexture.depth = MapSprite.depth + 1;
		}

		// Set this map's properties
		shouldShowPlayer = _showPlayer;
		if (PlayerIndicator != null) {
			PlayerIndicator.SetActive(shouldShowPlayer);
			// Depth 5 keeps the player indicator above the markers, which use depth 4.
			PlayerIndicator.GetComponent<UISprite>().depth = 5;
		}
		
		// Add markers for the the static map icons
		var iconIndex = 0;
		foreach (var markerEntry in staticMapIcons) {
			AddMapMarker(markerEntry, iconIndex, true);
			iconIndex++;
		}
		
		// Add markers for the the dynamic map icons
		if (_showDyanmicMarkers) {
			UpdateDynamicMarkers(GameObjectSingleton<ApplicationController>.Instance.GameUI.MapMarkers);
		}
		
		// Running Update here positions the player and applies any library MapInfo before the
		// first frame is drawn.
		Update();
		
		//If screen height < map height, scale map to fit screen
		if(Screen.height < MapSprite.height){ 

			// Shrinking to fit the screen only happens in the Login scene. For example, a screen
			// height of 600 and a map height of 800 give scale 0.75, and the clamp yields 0.65.
			// The scale is always kept between 0.5 and 1.
			if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Equals("Login")) {
				var scale = ((float) Screen.height / (float) MapSprite.height);
				transform.parent.localScale = transform.parent.localScale * Mathf.Clamp(scale - 0.1f, 0.5f, 1f);
				var pos = transform.parent.position;
				transform.parent.position = new Vector3(pos.x * 0.5f, pos.y * (scale * 0.9f), pos.z);
			}
		}
	}

	public void Start() {
		Instances.Add(this);
	}

	public void OnDestroy() {
		Instances.Remove(this);
	}

	public void Update() {
		// This lookup uses the full mapName. A "_full" map therefore keeps the MapInfo copied in
		// Initialize unless the library holds an exact entry.
		var libraryMapInfo = GameObjectSingleton<ApplicationController>.Instance.GameUI.MapLibrary.FirstOrDefault(item => item.MapName == mapName);
		if (libraryMapInfo != null) {
			MapInfo = libraryMapInfo;
		}
		
		if (shouldShowPlayer) {
			var curPlayer = GameObjectSingleton<ApplicationController>.Instance.Player;
			var playerServerPos = UnityUtil.CreateFromVec2(UnityUtil.ConvertToServerPos2(curPlayer.transform.localPosition));
			// Server y is negated into the downward y of MapCenter. It is negated again below
			// because NGUI's y axis points up.
			var finalPlayerPos = new Vector2(playerServerPos.x, -playerServerPos.y);
			finalPlayerPos = MapCenter + (finalPlayerPos * relativeScale * MapInfo.MapScale);
			PlayerIndicator.transform.localPosition = new Vector3(finalPlayerPos.x, -finalPlayerPos.y, -0.01f);
			// The model's yaw becomes a negative z rotation, so the arrow turns the same way the
			// character faces.
			PlayerIndicator.transform.eulerAngles = new Vector3(0, 0, -curPlayer.transform.eulerAngles.y);
		}
		
		
		//Raycast against the submap textures to find any interactions (again because the layers raydepth doesn't matter)
		var positionInMap = parent.GetRelativePos(Input.mousePosition);
		var posInMap = positionInMap - transform.localPosition; 
		
		var positionInMap2 = parent.GetRelativePos(Input.mousePosition);
		// Sub-map pixel lookups measure from the element's bottom-left corner, which is
		// localPosition minus height. Texture pixel rows also start at the bottom.
		var posInMap2 = positionInMap2 - new Vector3(transform.localPosition.x, transform.localPosition.y + height);

		foreach (var texture in subMapTextures) {
			var pixelX = Mathf.Abs(Mathf.RoundToInt( (posInMap2.x /  width) * texture.width));
			var pixelY = Mathf.Abs(Mathf.RoundToInt( (posInMap2.y / height) * texture.height));
			// The first sub-map with a non-transparent pixel under the cursor wins, so the order
			// of subMapTextures decides priority where regions overlap.
			if (texture.GetPixel(pixelX, pixelY).a > 0) { //If alpha value of texture at this position isn't 0, show that overlay texture
				// The texture name's prefix before '_' must match the suffix of the
				// "SubMapTexture_" object name for the tween lookup to find it.
				var textureNameSplit = texture.name.Split('_')[0];
				if (textureNameSplit != selectableSubMap || selectableSubMap == null) {
					if (curTweenColor != null) {//(if not first):play reverse onto the previously hovered overlay
						curTweenColor.PlayReverse();
					}
					curTweenColor = transform.Find("SubMapTexture_" + textureNameSplit).GetComponent<TweenColor>(); //Play forward on the new overlay
					curTweenColor.PlayForward();
					selectableSubMap = textureNameSplit;
				}
				return;
			}
			else if( texture.name.Split('_')[0] == selectableSubMap) { //if mouse is over the current overlay and now isn't rewind
				if (curTweenColor != null) {
					curTweenColor.PlayReverse();
					curTweenColor = null;
					selectableSubMap = null;
				}
			}
		}
	}

	/// <summary>
	/// Update icons associated with dynamic markers. This first removes existing markers, then adds new ones from the dynamic marker collection.
	/// </summary>
	public void UpdateDynamicMarkers(MapIconEntry[] _dynamicMarkers) {
		//Remove old dynamic markers
		foreach (Transform child in transform) {
			// Only objects named "DynamicIcon…" are removed. Static "Icon…" markers and the map
			// sprites stay.
			if (child.name.StartsWith("DynamicIcon")) {
				Destroy(child.gameObject);
			}
		}
		
		// Add markers for the the dynamic map icons.
		if (_dynamicMarkers != null) {
			var dynamicIconIndex = 0;
			foreach (var markerEntry in _dynamicMarkers) {
				if (markerEntry.MapVisibility) {
					AddMapMarker(markerEntry, dynamicIconIndex, false);
				}
				// The index advances even for hidden markers, so the name keeps matching the
				// entry's position in the MapMarkers array.
				dynamicIconIndex++;
			}
		}
	}

	/// <summary>
	/// Handles mouse entering a marker by showing the marker's tooltip
	/// </summary>
	public void OnMarkerEnter(GameObject _markerObj) {
		var entry = GetMarkerEntry(_markerObj);
		if (entry != null && entry.Tooltip != null) {
			Tooltip.ShowText(entry.Tooltip, "");
		}
	}
	
	/// <summary>
	/// Handles mouse exiting a marker
	/// </summary>
	public void OnMarkerExit(GameObject markerObj) {
		Tooltip.ShowText("", "");
	}
	
	/// <summary>
	/// Event that gets triggered when the user clicks a marker.
	/// </summary>
	/// <param name="_markerObj">The GameObject representing the marker that has been clicked</param>
	public void OnMarkerClicked(GameObject _markerObj) {
		var entry = GetMarkerEntry(_markerObj);
		if (entry != null && entry.ButtonId != null) {
			parent.SendWindowResponse(entry.ButtonId);
		}
	}

	public void OnMapClicked(GameObject _gameObject) {
		var positionInMap = parent.GetRelativePos(Input.mousePosition);
		var posInMap = positionInMap - new Vector3(transform.localPosition.x, -transform.localPosition.y); 
		
		// Update offsets for how to display the new map
		var finalHoverPos = new Vector2((posInMap.x - MapCenter.x) / relativeScale / MapInfo.MapScale, -(posInMap.y - MapCenter.y) / relativeScale / MapInfo.MapScale);
		
		var positionInMap2 = parent.GetRelativePos(Input.mousePosition);
		var posInMap2 = positionInMap2 - new Vector3(transform.localPosition.x, transform.localPosition.y + height); 
		
		//Raycast against the submap textures to find any interactions (again because the layers raydepth doesn't matter)
		if (UICamera.currentTouchID == -1) //Only register single clicks
		{
			foreach (var texture in subMapTextures) {
				var pixelX = Mathf.Abs(Mathf.RoundToInt((posInMap2.x / width) * texture.width));
				var pixelY = Mathf.Abs(Mathf.RoundToInt((posInMap2.y / height) * texture.height));
				if (texture.GetPixel(pixelX, pixelY).a > 0) {
					var textureNameSplit = texture.name.Split('_')[0];
					// A hit on a sub-map sends "SubMapButton|name" and suppresses the MapClick
					// response.
					parent.SendWindowResponse("SubMapButton|" + textureNameSplit);
					return;
				}
			}
		}

		parent.SendWindowResponse("MapClick", new[] { new KeyValuePair<string, string>("Location", $"{finalHoverPos.x},{finalHoverPos.y}") });
	}

	/// <summary>
	/// Given a game object representing a marker, retrieves the marker entry that represents that marker.
	/// </summary>
	/// <param name="_markerGameObj">A game object representing the marker who's entry we'd like to retrieve</param>
	/// <returns>The matching marker entry, or null if there is none</returns>
	private MapIconEntry GetMarkerEntry(GameObject _markerGameObj) {
		MapIconEntry markerEntry = null;
		if (_markerGameObj.name.StartsWith("Dynamic")) {
			var dynamicMarkerIndex = -1;
			var mapMarkers = GameObjectSingleton<ApplicationController>.Instance.GameUI.MapMarkers;
			// 11 is the length of "DynamicIcon" and 4 below is the length of "Icon". Both must
			// change if those name prefixes change. Parse failures and out-of-range indices return
			// null.
			if (mapMarkers != null && Int32.TryParse(_markerGameObj.name.Substring(11), out dynamicMarkerIndex) && dynamicMarkerIndex >= 0 &&  dynamicMarkerIndex < mapMarkers.Length) {
				markerEntry = mapMarkers[dynamicMarkerIndex];
			}
		}
		else {
			var iconIndex = -1;
			if (Int32.TryParse(_markerGameObj.name.Substring(4), out iconIndex) && iconIndex >= 0 && iconIndex < staticMapIcons.Count) {
				markerEntry = staticMapIcons[iconIndex];
			}
		}
		return markerEntry;
	}

	/// <summary>
	/// Adds a map icon to the map given a MapIconEntry
	/// </summary>
	private void AddMapMarker(MapIconEntry _entry, int _iconIndex, bool _isStatic) {
		UIAtlas atlas = null;
		UISpriteData spriteData = null;
		// The first atlas that lists the sprite is used. If no atlas has it, no marker object is
		// created.
		foreach (var curAtlas in parent.AtlasLibrary) {
			if (curAtlas.GetListOfSprites().Contains(_entry.SpriteName)) {
				spriteData = curAtlas.GetSprite(_entry.SpriteName);
				atlas = curAtlas;
				break;
			}
		}

		if (spriteData != null) {
			var mapIconObj = NGUITools.AddChild(gameObject);
			mapIconObj.transform.parent = transform;
			if (_isStatic) {
				mapIconObj.name = "Icon" + _iconIndex;
			}
			else {
				mapIconObj.name = "DynamicIcon" + _iconIndex;
			}
			var finalPos = MapCenter + (new Vector2(_entry.Location.x, -_entry.Location.y) * relativeScale * MapInfo.MapScale);
			mapIconObj.transform.localPosition = new Vector3(finalPos.x, -finalPos.y, -0.01f);
			
			var sprite = mapIconObj.AddComponent<UISprite>();
			sprite.atlas = atlas;
			sprite.type = UIBasicSprite.Type.Simple;
			sprite.spriteName = _entry.SpriteName;
			sprite.height = _entry.Height;
			sprite.width = _entry.Width;
			// Markers draw below the player indicator, which uses depth 5.
			sprite.depth = 4;

			// Add functionality if this icons has a tooltip

			if (_entry.Tooltip != null && _entry.Tooltip != "") {

				var collider = mapIconObj.AddComponent<BoxCollider>();
				collider.size = new Vector3(_entry.Width, _entry.Height, 1);
				var buttonMessage = mapIconObj.AddComponent<UIButtonMessage>();
				buttonMessage.target = gameObject;
				buttonMessage.functionName = "OnMarkerEnter";
				buttonMessage.trigger = UIButtonMessage.Trigger.OnMouseOver;

				var buttonMessage2 = mapIconObj.AddComponent<UIButtonMessage>();
				buttonMessage2.target = gameObject;
				buttonMessage2.functionName = "OnMarkerExit";
				buttonMessage2.trigger = UIButtonMessage.Trigger.OnMouseOut;

				var buttonMessage3 = mapIconObj.AddComponent<UIButtonMessage>();
				buttonMessage3.target = gameObject;
				buttonMessage3.functionName = "OnMarkerClicked";
				buttonMessage3.trigger = UIButtonMessage.Trigger.OnClick;
				
				var buttonScale = mapIconObj.AddComponent<UIButtonScale>();
				buttonScale.tweenTarget = mapIconObj.transform;
			}
		}
	}
}

/*
 * Central scene component for the in-game NGUI interface: it holds inspector references to HUD
 * parents, panels and prefabs, and passes calls from elsewhere on to them, such as target-request
 * mode, combat stance, combat indicator and system messages. Start registers the instance with the
 * ApplicationController singleton and hides the whole object when the game state is not Game. Its
 * static helpers find textures by walking the loaded mod bundles first and falling back to
 * Resources, cache atlases loaded from Resources, and expand localization tokens in label text.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ShardsMessage;
using UnityEngine;

public class GameUI : MonoBehaviour
{
    public GameObject HUDParent;
    public GameObject CommonUIParent;
    public GameObject EditModeHUDParent;

    public GameObject OverheadPanelParent;
    public GameObject ObjectOverheadPanelPrefab;
    
    public GameObject OverheadChatElementPrefab;
    public GameObject OverheadCombatElementPrefab;

    public GameObject VisualizerCubePrefab;
    
    public ClientObjectTransformEditor ClientObjectTransformEditorParent;

    public InfoSystemMessagePanel InfoSystemMessagePanel;
    public EventSystemMessagePanel EventSystemMessagePanel;

    public SettingsPanel SettingsPanel;

    public ActionPanel ActionPanel;

    public PlayerStatusBars StatusBarPanel;

    public RadialMenu RadialMenuPanel;

    public ContextMenuPanel ContextMenuPanel;

    public TargetPanel TargetPanel;
    public InGameStore InGameStorePanel;

    public StanceElement AggressiveStanceElement;
    public StanceElement PassiveStanceElement;
    public StanceElement DefensiveStanceElement;

    public CombatToggle ActionCombatToggle;
    
    public GameObject TargetObjPanel;
    public GameObject TargetLocPanel;
    
    public UIAnchor TopLeftAnchor;

    public GameObject EquipmentScenePrefab;

    public GameObject FrozenScreenTexturePrefab;

    public UILabel VersionLabel;
    
    public UIAtlas[] AtlasLibrary;
    /// <summary>
    /// Static, so loaded atlases are shared by all GameUI instances and not tied to any scene
    /// object; GetAtlas fills it on demand.
    /// </summary>
    public static Dictionary<string, UIAtlas> DynamicAtlasLibrary = new Dictionary<string, UIAtlas>();

    public ChatWindow ChatWindow;

    private MapIconEntry[] mapMarkers = null;
    public MapIconEntry[] MapMarkers
    {
        get { return mapMarkers; }
        set { mapMarkers = value; }
    }

    public MapInfo[] MapLibrary;

    /// <summary>
    /// Looks up the UIRoot on this same GameObject on first use and caches it; yields null if none
    /// is attached.
    /// </summary>
    public UIRoot NGUIRoot
    {
        get
        {
            if (nguiRoot == null)
            {
                nguiRoot = GetComponent<UIRoot>();
            }
            return nguiRoot;
        }
    }
    private UIRoot nguiRoot;
    
    /// <summary>
    /// Exposes the root's pixelSizeAdjustment, the factor NGUI derives from its scaling settings.
    /// </summary>
    public float UIScale
    {
        get
        {
            return NGUIRoot.pixelSizeAdjustment;
        }
    }
    
    /// <summary>
    /// Maps newScale onto the root's manual height, inverted so a larger value gives a smaller
    /// virtual height and larger widgets: 0 gives 1080, 0.5 gives 924 (312 * 0.5 + 768), 1 gives
    /// 768. Values outside 0 to 1 are not clamped and go past those bounds.
    /// </summary>
    public void SetUIScale(float newScale)
    {
        const float maxHeight = 1080;
        const float minHeight = 768;
        
        float flipScale = 1 - newScale;
        float heightRange = maxHeight - minHeight;
        NGUIRoot.manualHeight = (int)(heightRange * flipScale + minHeight);
        
        // Exactly 0 switches to Flexible scaling, where the manual height set above does not drive
        // the scale; any other value uses Constrained.
        if (newScale == 0)
        {
            NGUIRoot.scalingStyle = UIRoot.Scaling.Flexible;
        }
        else
        {
            NGUIRoot.scalingStyle = UIRoot.Scaling.Constrained;
        }
    }

    /// <summary>
    /// Replaces each [$key] token with Localization.Get(key), scanning left to right and
    /// remembering the last '[' that is followed by '$' and at least two more characters. A key
    /// with no translation (Get returns it unchanged) is left as written. Example: "ab[$KEY]cd"
    /// with KEY translated to "Hello" becomes "abHellocd". Null input returns null.
    /// </summary>
    public static string ProcessLabelText(string _string)
    {
        int startIndex = -1;

        if (_string == null)
        {
            return null;
        }

        for (int index = 0; index < _string.Length; index++)
        {
            var curChar = _string[index];

            if (curChar == '[' && _string.Length > index + 1)
            {
                if (_string[index + 1] == '$' && _string.Length > index + 3)
                {
                    startIndex = index;
                }
            }
            else if (curChar == ']' && startIndex != -1)
            {
                int length = index - startIndex;

                if (length >= 3)
                {
                    // The key is the text between "[$" and "]": for "[$KEY]" starting at 2 with
                    // ']' at 7, length is 5 and the substring is 3 characters from index 4.
                    string locString = _string.Substring(startIndex + 2, length - 2);
                    string localized = Localization.Get(locString);

                    if (localized != locString)
                    {
                        // Rebuilds the string as prefix, translation and the rest after the
                        // closing bracket; startIndex + key length + 3 skips '[', '$', the key and
                        // ']'.
                        _string = _string.Substring(0, startIndex) + localized + _string.Substring(startIndex + locString.Length + 3);
                        
                        // Moves index onto the last character of the inserted text so the loop's
                        // increment resumes right after it and the translation is not rescanned:
                        // in the example 7 + (5 - 3) - 3 = 6, the 'o' of "Hello", and scanning
                        // continues at 'c'. Resetting startIndex stops a later ']' from pairing
                        // with this token.
                        index += (localized.Length - locString.Length) - 3;
                        startIndex = -1;
                    }
                }
            }
        }

        return _string;
    }

    /// <summary>
    /// Returns the first "Assets/UI/Maps/&lt;name&gt;.png" found in a loaded mod bundle, skipping
    /// bundles of type None and those not loaded, so the order in which Bundles enumerates decides
    /// which mod wins when several supply the same map. Otherwise it loads "UI/Maps/&lt;name&gt;"
    /// from Resources, which gives null when absent.
    /// </summary>
    public static Texture2D GetMapTexture(string mapName)
    {
        // Check for custom content first since this is most likely somebody trying to get custom AFTER we load base game stuff
        if (GameObjectSingleton<ApplicationController>.Instance.CustomBundleLibrary != null)
        {
            foreach (var kvp in GameObjectSingleton<ApplicationController>.Instance.CustomBundleLibrary.Bundles)
            {
                if (kvp.Value.ModBundleType == ModBundleData.BundleType.None)
                {
                    continue;
                }

                if (kvp.Value.LoadedBundle == null)
                {
                    continue;
                }

                Texture2D newTexture = kvp.Value.LoadedBundle.LoadAsset<Texture2D>("Assets/UI/Maps/" + mapName + ".png");

                if (newTexture != null)
                {
                    // A mod map may carry an optional "<name>Info.prefab" whose CustomMapLibrary is
                    // applied as a side effect of loading the texture.
                    GameObject mapInfoGO = kvp.Value.LoadedBundle.LoadAsset<GameObject>("Assets/UI/Maps/" + mapName + "Info.prefab");

                    if (mapInfoGO != null)
                    {
                        CustomMapLibrary mapLibInfo = mapInfoGO.GetComponent<CustomMapLibrary>();
                        mapLibInfo.Apply();
                    }

                    return newTexture;
                }
            }
        }

        // Fallback to original resources
        return Resources.Load("UI/Maps/" + mapName, typeof(Texture2D)) as Texture2D;
    }

    /// <summary>
    /// Same lookup order as GetMapTexture, under UI/Textures, without the Info prefab step.
    /// </summary>
    public static Texture2D GetUITexture(string textureName)
    {
        // Check for custom content first since this is most likely somebody trying to get custom AFTER we load base game stuff
        if (GameObjectSingleton<ApplicationController>.Instance.CustomBundleLibrary != null)
        {
            foreach (var kvp in GameObjectSingleton<ApplicationController>.Instance.CustomBundleLibrary.Bundles)
            {
                if (kvp.Value.ModBundleType == ModBundleData.BundleType.None)
                {
                    continue;
                }

                if (kvp.Value.LoadedBundle == null)
                {
                    continue;
                }

                Texture2D newTexture = kvp.Value.LoadedBundle.LoadAsset<Texture2D>("Assets/UI/Textures/" + textureName + ".png");

                if (newTexture != null)
                {
                    return newTexture;
                }
            }
        }

        // Fallback to original resources
        return Resources.Load("UI/Textures/" + textureName, typeof(Texture2D)) as Texture2D;
    }

    /// <summary>
    /// Same lookup under UI/Loading; each call is logged.
    /// </summary>
    public static Texture2D GetLoadingTexture(string textureName)
    {
        Debug.Log("Getting loading texture");

        // Check for custom content first since this is most likely somebody trying to get custom AFTER we load base game stuff
        if (GameObjectSingleton<ApplicationController>.Instance.CustomBundleLibrary != null)
        {
            foreach (var kvp in GameObjectSingleton<ApplicationController>.Instance.CustomBundleLibrary.Bundles)
            {
                if (kvp.Value.ModBundleType == ModBundleData.BundleType.None)
                {
                    continue;
                }

                if (kvp.Value.LoadedBundle == null)
                {
                    continue;
                }

                Texture2D newTexture = kvp.Value.LoadedBundle.LoadAsset<Texture2D>("Assets/UI/Loading/" + textureName + ".png");

                if (newTexture != null)
                {
                    return newTexture;
                }
            }
        }

        // Fallback to original resources
        return Resources.Load("UI/Loading/" + textureName, typeof(Texture2D)) as Texture2D;
    }

    /// <summary>
    /// Returns the cached atlas when present; otherwise loads the "UIAtlas/&lt;name&gt;" prefab
    /// from Resources and caches its UIAtlas component. A missing prefab returns null and caches
    /// nothing, so the next call tries Resources again.
    /// </summary>
    public static UIAtlas GetAtlas(string atlasName)
    {
        if (!DynamicAtlasLibrary.TryGetValue(atlasName, out var atlas))
        {
            GameObject atlasGO = Resources.Load("UIAtlas/" + atlasName, typeof(GameObject)) as GameObject;

            if (atlasGO != null)
            {
                atlas = atlasGO.GetComponent<UIAtlas>();
                DynamicAtlasLibrary[atlasName] = atlas;
            }
        }

        return atlas;
    }

    /// <summary>
    /// Builds the item texture name from the client id, so id 42 with _isMask gives
    /// "Object42_Mask", then searches mod bundles under Assets/UI/Items before Resources UI/Items.
    /// The Resources load passes no type, so an asset of another type at that path yields null
    /// through the as cast.
    /// </summary>
    public static Texture2D GetSpriteTextureForClientId(uint _clientId, bool _isMask = false)
    {
        var textureName = "Object" + _clientId;

        if (_isMask)
        {
            textureName += "_Mask";
        }

        // Check for custom content first since this is most likely somebody trying to get custom AFTER we load base game stuff
        if (GameObjectSingleton<ApplicationController>.Instance.CustomBundleLibrary != null)
        {
            foreach (var kvp in GameObjectSingleton<ApplicationController>.Instance.CustomBundleLibrary.Bundles)
            {
                if (kvp.Value.ModBundleType == ModBundleData.BundleType.None)
                {
                    continue;
                }

                if (kvp.Value.LoadedBundle == null)
                {
                    continue;
                }

                Texture2D spriteTexture = kvp.Value.LoadedBundle.LoadAsset<Texture2D>("Assets/UI/Items/" + textureName + ".png");

                if (spriteTexture != null)
                {
                    return spriteTexture;
                }
            }
        }

        // Fallback to original resources
        return Resources.Load("UI/Items/" + textureName) as Texture2D;
    }

    /// <summary>
    /// Registers this instance as ApplicationController's GameUI first, so the reference is set
    /// even when the object then deactivates itself outside the Game state. A missing
    /// FloatingPanelManager is only logged and startup carries on.
    /// </summary>
    public void Start()
    {
        GameObjectSingleton<ApplicationController>.Instance.GameUI = this;
        if (FloatingPanelManager.Instance == null)
        {
            Debug.LogError("Unabled to find FloatingPanelManager component in the scene");
        }

        if (GameObjectSingleton<ApplicationController>.Instance.CurGameState != ApplicationController.GameState.Game)
        {
            gameObject.SetActive(false);
        }

        if (VersionLabel != null)
        {
            VersionLabel.text = "Alpha v" + ApplicationController.c_clientVersion;
        }
    }

    /// <summary>
    /// The default tooltip is moved under the floating panel manager's top-left anchor before the
    /// parents are hidden, so it is not hidden with them if it sat beneath them.
    /// </summary>
    public void DisableFixedUI()
    {
        HUDParent.SetActive(false);
        Tooltip.mDefaultTooltip.transform.parent = FloatingPanelManager.Instance.GetPanelAnchor(UIAnchor.Side.TopLeft).transform;
        CommonUIParent.SetActive(false);
    }

    /// <summary>
    /// Shows the location prompt for ServerLoc and the object prompt for ServerAnyObj, ServerDynObj
    /// and Attack; every other request type hides both.
    /// </summary>
    public void UpdateTargetRequestType(InputController.TargetRequestType _requestType)
    {
        if (_requestType == InputController.TargetRequestType.ServerLoc)
        {
            TargetObjPanel.SetActive(false);
            TargetLocPanel.SetActive(true);
        }
        else if (_requestType == InputController.TargetRequestType.ServerAnyObj ||
                 _requestType == InputController.TargetRequestType.ServerDynObj ||
                 _requestType == InputController.TargetRequestType.Attack)
        {
            TargetObjPanel.SetActive(true);
            TargetLocPanel.SetActive(false);
        }
        else
        {
            TargetObjPanel.SetActive(false);
            TargetLocPanel.SetActive(false);
        }
    }

    public void SetCombatIndicator(bool _inCombat)
    {
        ActionCombatToggle.InCombat = _inCombat;
    }

    /// <summary>
    /// Matches names exactly and case-sensitively, activating at most one element; a null or
    /// unknown stance turns all three off.
    /// </summary>
    public void SetCombatStance(string stance)
    {
        AggressiveStanceElement.IsActive = stance == "Aggressive";
        PassiveStanceElement.IsActive = stance == "Passive";
        DefensiveStanceElement.IsActive = stance == "Defensive";
    }
    
    /// <summary>
    /// Uses the same names as SetCombatStance; any other string returns null.
    /// </summary>
    public StanceElement GetStanceElement(string stance)
    {
        StanceElement stanceElem = null;

        switch (stance)
        {
            case "Aggressive":
                stanceElem = AggressiveStanceElement;
                break;
            case "Defensive":
                stanceElem = DefensiveStanceElement;
                break;
            case "Passive":
                stanceElem = PassiveStanceElement;
                break;
        }

        return stanceElem;
    }

    /// <summary>
    /// The message is dropped when the panel reference is unassigned; HandleSystemMessageInfo does
    /// the same for the info panel.
    /// </summary>
    public void HandleSystemMessageEvent(string message)
    {
        if (EventSystemMessagePanel != null)
        {
            EventSystemMessagePanel.AddEvent(message);
        }
    }

    public void HandleSystemMessageInfo(string message)
    {
        if (InfoSystemMessagePanel != null)
        {
            InfoSystemMessagePanel.AddEvent(message);
        }
    }
}

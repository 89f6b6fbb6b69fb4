using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using ShardsMessages;
using ShardsMessages.RegionToClient;
using System;

/// @file DynamicWindow.cs
/// Dynamic windows are simple fragment based scripted windows used for
/// things like interactive books and vendor stores.

/// <summary>
/// Window object. Created and managed dynamically.
/// </summary>
public class DynamicWindow : FloatingPanel
{
    /// <summary>
    /// Optional click sounds.
    /// </summary>
    public string optionalUIHover
    {
        get { return UISound.OptionalMouseHoverPath; }
    }

    /// <summary>
    /// Optional click sounds.
    /// </summary>
    public string optionalUIClick
    {
        get { return UISound.OptionalMouseClickPath; }
    }

    /// <summary>
    /// Optional close sound.
    /// </summary>
    public string optionalUIClose
    {
        get { return UISound.OptionalWindowClosePath; }
    }

    /// <summary>
    /// Definitions for atlas sprites the server can use for button customization
    /// </summary>
    [Serializable]
    public class ButtonSpriteDefinition
    {
        public string ButtonName;
        public string DefaultSprite;
        public string HoverSprite;
        public string ClickSprite;
        public string DisabledSprite;
    }

    public ButtonSpriteDefinition[] DefaultButtonSprites;

    /// <summary>
    /// Main window frame library
    /// </summary>
    public GameObject[] WindowFramePrefabs;

    /// <summary>
    /// Interactive button library
    /// </summary>
    public GameObject[] ButtonPrefabs;

    /// <summary>
    /// User action library. Used for the hotbar.
    /// </summary>
    public GameObject[] UserActionPrefabs;

    /// <summary>
    /// Label element prefab
    /// </summary>
    public GameObject LabelPrefab;

    /// <summary>
    /// Scrollable label prefab
    /// </summary>
    public GameObject ScrollableLabelPrefab;

    /// <summary>
    /// Scrollable window prefab
    /// </summary>
    public GameObject ScrollWindowPrefab;

    /// <summary>
    /// Character portrait prefab
    /// </summary>
    public GameObject PortraitPrefab;

    /// <summary>
    /// Input text field prefab
    /// </summary>
    public GameObject TextFieldPrefab;

    /// <summary>
    /// Map display prefab
    /// </summary>
    public GameObject MapPrefab;

    /// <summary>
    /// UI progress bar prefab
    /// </summary>
    public GameObject ProgressBarPrefab;

    /// <summary>
    /// Stat bar UI element prefab
    /// </summary>
    public GameObject StatBarPrefab;

    /// <summary>
    /// Skill slider element prefab
    /// </summary>
    public GameObject SkillSliderPrefab;

    /// <summary>
    /// Scene container element prefab
    /// </summary>
    public GameObject ContainerScenePrefab;

    /// <summary>
    /// Standard object icon size
    /// </summary>
    private const float OBJECT_ICON_SIZE = 64.0f;

    /// <summary>
    /// Collected font library
    /// </summary>
    public UIFont[] FontLibrary;

    /// <summary>
    /// Atlas library (sprites)
    /// </summary>
    public UIAtlas[] AtlasLibrary
    {
        get { return ApplicationController.Instance.GameUI.AtlasLibrary; }
    }

    /// <summary>
    /// Standard texture material
    /// </summary>
    public Material UITextureMaterial;

    /// <summary>
    /// Texture sprite material
    /// </summary>
    public Material UISpriteTextureMaterial;

    /// <summary>
    /// Sound component of the window.
    /// </summary>
    private FMODUISound UISound;

    /// <summary>
    /// Maintained button index.
    /// </summary>
    private int buttonIndex = 0;

    /// <summary>
    /// Frame fragment of the window.
    /// </summary>
    private DynamicWindowDefaultWindowFrame frameComp;

    /// <summary>
    /// Target id that the window was attached to.
    /// </summary>
    private UInt64 targetId;

    /// <summary>
    /// Window id of the dynamic window.
    /// </summary>
    private string windowId;

    /// <summary>
    /// Callback invoked on window responses.
    /// </summary>
    private DynamicWindowCallback windowCallback;

    /// <summary>
    /// Number of subwindows created so far.
    /// </summary>
    private int subWindowIndex;

    /// <summary>
    /// Maintained depth of the window elements.
    /// </summary>
    private int depth;

    /// <summary>
    /// Template reference of the window.
    /// </summary>
    private DynamicWindowTemplate.Window windowTemplateRef;

    /// <summary>
    /// Whether the window is fixed in place.
    /// </summary>
    private bool isFixed;

    /// <summary>
    /// Time of the last window update.
    /// </summary>
    private DateTime lastUpdate;

    /// <summary>
    /// List of button formats.
    /// Useful for getting extra button details when it is clicked.
    /// </summary>
    private List<ButtonFormat> allButtons = new List<ButtonFormat>();

    /// <summary>
    /// List of text field elements.
    /// These will each have data sent in the reply.
    /// </summary>
    private List<DynamicWindowTextField> allFieldElements = new List<DynamicWindowTextField>();

    /// <summary>
    /// List of container scene elements to update in the window
    /// </summary>
    private List<DynamicWindowContainerElement> allContainerElements = new List<DynamicWindowContainerElement>();

    /// <summary>
    /// Helps keep track of scrollbar positions for different dynamic window types
    /// </summary>
    private static Dictionary<string, float[]> savedScrollbarPositions = new Dictionary<string, float[]>();

    /// <summary>
    /// Forced panel depth used for UI windows with specific depths. -1 is unforced and drag controlled.
    /// </summary>
    private int forceDepth = -1;

    public string WindowId
    {
        get { return windowId; }
    }

    public UInt64 TargetId
    {
        get { return targetId; }
    }

    public bool IsActive
    {
        get { return isActive; }
    }

    public override bool IsFixed
    {
        get { return isFixed; }
    }

    public override bool IsDepthForced
    {
        get { return forceDepth != -1; }
    }

    public override int ForceDepth
    {
        get { return forceDepth; }
    }

    /// <summary>
    /// Does any preliminary setup on the window object.
    /// Called when the object is created or enabled.
    /// </summary>
    public void Start()
    {
    }

    /// <summary>
    /// Delegate used for window hookbacks.
    /// This simply allows the window manager to do things when events on the window
    /// occur, letting the game functionality actually be attached to fragments.
    /// </summary>
    /// <param name="targetId">Target id that the window was attached to.</param>
    /// <param name="windowId">Window id of the dynamic window.</param>
    /// <param name="windowResult">Result value the server is expecting.</param>
    /// <param name="fields">Components of the input fields on the window if they exist, null otherwise. 
    /// Array of key value pairs with the format {FieldId : Text in field}.</param>
    public delegate void DynamicWindowCallback(UInt64 targetId, string windowId, string windowResult, KeyValuePair<string, string>[] fields);

    /// <summary>
    /// Sets up the window with all it's defined UI elements.
    /// Decomposes the message definition into UI elements including panels,
    /// buttons, labels, etc.
    /// </summary>
    /// <param name="_windowFormat">Window format.</param>
    public void Initialize(DynamicWindowCallback _callbackFunc, UInt64 _targetId, string _windowId, DynamicWindowFormat _windowFormat, bool _wasOpen)
    {
        // Get the sound component
        UISound = gameObject.GetComponent<FMODUISound>();

        windowCallback = _callbackFunc;
        targetId = _targetId;
        windowId = _windowId;

        // The default of -1 leaves depth under drag control. Any other value pins the panel at
        // that depth.
        forceDepth = _windowFormat.ForceDepth;

        // Only "Transparent" windows are fixed. All other window types can be dragged.
        isFixed = _windowFormat.WindowType == "Transparent";

        lastUpdate = DateTime.UtcNow;

        // Start building the window ui
        ParseFormat(_windowFormat, _wasOpen);

        // Restore scrollbar values
        if (savedScrollbarPositions.ContainsKey(windowId))
        {
            // Scrollbars are matched to the saved values by their order in the hierarchy, not by
            // name. If the server changes how many bars there are or where they sit, the values
            // land on the wrong bars. Bars beyond the saved array keep their default value.
            int barIndex = 0;
            float[] scrollArray = savedScrollbarPositions[windowId];
            foreach (UIScrollBar bar in transform.GetComponentsInChildren<UIScrollBar>())
            {
                // Restore the bar value
                if (scrollArray.Length > barIndex)
                {
                    bar.value = scrollArray[barIndex];

                    // Also try to find the ScrollWindow and tell it to update if this bar is on one of those.
                    DynamicWindowScrollWindow scrollWindow = bar.transform.GetComponentInParent<DynamicWindowScrollWindow>();
                    if (scrollWindow != null)
                    {
                        scrollWindow.UpdateWindow();
                    }
                }

                barIndex++;
            }
        }
    }

    /// <summary>
    /// Saves the scrollbar positions, lets the fragments close and destroys the window.
    /// </summary>
    public override void CloseWindow()
    {
        // Scroll positions are stored per windowId in a static dictionary, so they outlive this
        // window and carry over to the next window opened with the same id. A window with no bars
        // saves an empty array, which clears any stale values.
        if (windowId != null)
        {
            UIScrollBar[] scrollBars = transform.GetComponentsInChildren<UIScrollBar>();
            if (scrollBars.Length != 0)
            {
                // This saves scrollValue, while the restore step sets value.
                savedScrollbarPositions[windowId] = scrollBars.Select(item => item.scrollValue).ToArray();
            }
            else
            {
                savedScrollbarPositions[windowId] = new float[0];
            }
        }

        foreach (DynamicWindowTextField textField in transform.GetComponentsInChildren<DynamicWindowTextField>())
        {
            textField.OnClose();
        }

        if (frameComp != null)
        {
            frameComp.OnClose();
        }

        FloatingPanelManager.Instance.RemovePanel(this);
        Destroy(gameObject);
    }

    public void ForceDrag()
    {
        base.StartDragging();
    }

    private UIAnchor.Side GetAnchorFromString(string _anchorStr)
    {
        UIAnchor.Side anchor = UIAnchor.Side.TopLeft;
        if (Enum.IsDefined(typeof(UIAnchor.Side), _anchorStr))
        {
            anchor = (UIAnchor.Side)Enum.Parse(typeof(UIAnchor.Side), _anchorStr);
        }
        return anchor;
    }

    #region Element Creation

    /// <summary>
    /// Returns the sprite prefab by name.
    /// </summary>
    /// <returns>The sprite prefab by name.</returns>
    /// <param name="_prefabName">Prefab name.</param>
    /// <param name="_prefabs">Prefab list.</param>
    private GameObject GetPrefabByName(string _prefabName, GameObject[] _prefabs)
    {
        // A missing or unknown name falls back to the prefab named "Default". If there is none,
        // this returns null, and the AddChild call that follows receives that null.
        if (_prefabName != null && _prefabName != "")
        {
            foreach (GameObject _go in _prefabs)
            {
                if (_go != null && _go.name == _prefabName)
                {
                    return _go;
                }
            }
        }

        // If not found, return default
        foreach (GameObject _go in _prefabs)
        {
            if (_go.name == "Default")
            {
                return _go;
            }
        }

        return null;
    }

    /// <summary>
    /// Configures and creates a button on the window
    /// </summary>
    private GameObject AddButton(ButtonFormat _buttonFormat, GameObject _parent, float _offsetX, float _offsetY)
    {
        GameObject buttonObj = null;
        buttonObj = NGUITools.AddChild(_parent, GetPrefabByName(_buttonFormat.ButtonType, ButtonPrefabs));

        float x = (float)_buttonFormat.X;
        float y = (float)_buttonFormat.Y;
        buttonObj.transform.localPosition = new Vector3(_offsetX + x, -(y + _offsetY), 0);

        float width = (float)_buttonFormat.Width;
        float height = (float)_buttonFormat.Height;

        // Parse button state
        string buttonState = _buttonFormat.ButtonState != null ? _buttonFormat.ButtonState : "";

        // Initialize the button
        DynamicWindowDefaultButton dwDefaultButton = buttonObj.GetComponent<DynamicWindowDefaultButton>();
        if (dwDefaultButton != null)
        {
            // Check buttons have no DynamicWindowDefaultButton component. Every button prefab must
            // carry one of the two components, or the call below throws.
            string buttonSprite = _buttonFormat.ButtonType != null ? _buttonFormat.ButtonType : "Default";
            dwDefaultButton.Initialize(width, height, depth, _buttonFormat.Text, buttonSprite, buttonState, _buttonFormat.CustomSprites, this);
        }
        else
        {
            DynamicWindowCheckButton dwCheckButton = buttonObj.GetComponent<DynamicWindowCheckButton>();
            dwCheckButton.Initialize(width, height, depth, _buttonFormat.Text, buttonState, this);
        }
        

        // Name the button after the current button index, so we can grab the button format in the click event
        buttonObj.name = buttonIndex.ToString();
        // The list position has to match the name given to the object just above. allButtons and
        // buttonIndex must always grow together, one entry per button.
        allButtons.Add(_buttonFormat);
        buttonIndex++;
        // Buttons take two depth slots, one for the background and one for the text, so the next
        // element draws above both.
        depth += 2;
        return buttonObj;
    }

    /// <summary>
    /// Configures and creates a label on the window
    /// </summary>
    /// <param name="_labelFormat">Label format.</param>
    /// <param name="_parent">Parent object to attach the window element to.</param>
    private GameObject AddLabel(LabelFormat _labelFormat, GameObject _parent, float _offsetX, float _offsetY)
    {
        UIWidget.Pivot alignment;
        if (_labelFormat.Alignment == "right")
        {
            alignment = UIWidget.Pivot.TopRight;
        }
        else if (_labelFormat.Alignment == "center")
        {
            alignment = UIWidget.Pivot.Top;
        }
        else if (_labelFormat.Alignment == "vcenter")
        {
            alignment = UIWidget.Pivot.Left;
        }
        else
        {
            alignment = UIWidget.Pivot.TopLeft;
        }

        float x = (float)_labelFormat.X;
        float y = (float)_labelFormat.Y;

        // If both sizes are 0, the label grows freely to fit its text. If only the width is 0, the
        // label keeps a fixed width and its height grows to fit. Any other case uses the sizes
        // that were given.
        bool autoWidth = (_labelFormat.Width == 0 && _labelFormat.Height == 0);
        bool autoHeight = (_labelFormat.Width == 0 && _labelFormat.Height != 0);

        int width = 1000;
        if (_labelFormat.Width != 0)
        {
            float unsafeWidth = (float)_labelFormat.Width;
            // The width is clamped to the range 20 to 1000. For example, 5 becomes 20 and 4000
            // becomes 1000.
            width = (int)Math.Max(20, Math.Min(1000, unsafeWidth));
        }

        float unsafeHeight = (float)_labelFormat.Height;

        float fontSize = 25;
        if (_labelFormat.FontSize != 0)
        {
            float unsafeFontSize = (float)_labelFormat.FontSize;
            // The font size is clamped to the range 10 to 128. A value of 0 means the default of
            // 25.
            fontSize = (int)Math.Max(10, Math.Min(128, unsafeFontSize));
        }
        bool outline = _labelFormat.Outline;

        GameObject labelObj = null;

        // It's a scrollable label
        if (_labelFormat.Scrollable)
        {
            // The height is clamped so it is never shorter than one line and never taller than
            // 1000. With font 25 and height 10, the result is 25.
            int height = (int)Mathf.Clamp(unsafeHeight, fontSize, 1000);

            labelObj = NGUITools.AddChild(_parent, ScrollableLabelPrefab);
            DynamicWindowScrollableLabel scrollLabel = labelObj.GetComponent<DynamicWindowScrollableLabel>();
            scrollLabel.Initialize(this, width, height, _labelFormat.Text, _labelFormat.Font, fontSize, alignment, outline, depth, _labelFormat.Style);
            labelObj.transform.localPosition = new Vector3(_offsetX + x, -(y + _offsetY), 0);
            depth += 2;
        }
        else // It's a normal text label
        {
            bool hasHeight = true;
            // A height of 0 stands for 1000 with no clamping. That way the label can wrap up to
            // the largest line count without truncating with an ellipsis.
            if (unsafeHeight == 0)
            {
                unsafeHeight = 1000;
                hasHeight = false;
            }

            int height = (int)Mathf.Clamp(unsafeHeight, fontSize, 1000);

            labelObj = NGUITools.AddChild(_parent, LabelPrefab);
            UILabel labelComponent = labelObj.GetComponent<UILabel>();
            // The line limit comes from the height divided by the font size. For example, height
            // 100 with font 25 gives 4 lines.
            labelComponent.maxLineCount = (int)(height / fontSize);
            if (hasHeight)
            {
                labelComponent.overflowMethod = UILabel.Overflow.ClampContent;
                labelComponent.overflowEllipsis = true;
            }
            // Auto sizing is applied after ClampContent, so it overrides the clamping mode. The
            // ellipsis flag stays set.
            if (autoWidth)
            {
                labelComponent.overflowMethod = UILabel.Overflow.ResizeFreely;
            }
            else if (autoHeight)
            {
                labelComponent.overflowMethod = UILabel.Overflow.ResizeHeight;
            }

            if (_labelFormat.Style == "bold")
            {
                labelComponent.fontStyle = FontStyle.Bold;
            }
            else if (_labelFormat.Style == "italic")
            {
                labelComponent.fontStyle = FontStyle.Italic;
            }
            else if (_labelFormat.Style == "boldanditalic")
            {
                labelComponent.fontStyle = FontStyle.BoldAndItalic;
            }

            if (_labelFormat.Font != null && _labelFormat.Font != "")
            {
                foreach (UIFont _font in FontLibrary)
                {
                    // The loop does not stop at the first match, so the last font with a matching
                    // name wins. An unknown name keeps the prefab's font.
                    if (_font.name == _labelFormat.Font)
                    {
                        labelComponent.bitmapFont = _font;
                    }
                }
            }

            // HACK: Fixes inconsistent dynamic font sizes from NGUI atlases to bitmaps
            if (labelComponent.bitmapFont.isDynamic)
            {
                fontSize *= 0.75f;
                _offsetY += 1;
            }

            labelComponent.fontSize = (int)fontSize;
            labelComponent.text = _labelFormat.Text;
            labelComponent.pivot = alignment;

            if (outline)
            {
                labelComponent.effectStyle = UILabel.Effect.Outline;
            }
            if (width != 0)
            {
                labelComponent.width = width;
            }
            if (height != 0)
            {
                labelComponent.height = height;
            }
            labelComponent.depth = depth;
            labelObj.transform.localPosition = new Vector3(_offsetX + x, -(y + _offsetY), 0);
            depth++;
        }




        return labelObj;
    }

    /// <summary>
    /// Configures and creates an image on the window
    /// </summary>
    /// <param name="_imageFormat">Image format.</param>
    /// <param name="_parent">Parent object to attach the window element to.</param>
    private GameObject AddImage(ImageFormat _imageFormat, GameObject _parent, float _offsetX, float _offsetY)
    {
        string spriteType = _imageFormat.SpriteType != null && _imageFormat.SpriteType != "" ? _imageFormat.SpriteType : "Simple";
        UIAtlas atlas = null;
        string spriteName = null;
        Texture2D uiTexture = null;
        Texture2D uiMaskTexture = null;
        bool uiShader = false;

        switch (spriteType)
        {
            case "Simple":
            case "Sliced":
                {
                    spriteName = _imageFormat.SpriteName;

                    // Hue requires the custom texture shader
                    if (_imageFormat.SpriteHue != 0)
                    {
                        uiShader = true;
                    }

                    // Search client texture library first
                    if (spriteType == "Simple")
                    {
                        uiTexture = GameUI.GetUITexture(spriteName);

                        if (uiTexture != null)
                        {
                            break;
                        }
                    }

                    // Sprite not found in client texture library, search atlases
                    foreach (UIAtlas _atlas in AtlasLibrary)
                    {
                        if (_atlas.GetListOfSprites().Contains(spriteName))
                        {
                            atlas = _atlas;
                            break;
                        }
                    }
                    break;
                }
            case "Object":
                {
                    uint displayId;
                    // An Object image's SpriteName is a numeric display id. If it cannot be
                    // parsed, nothing is found and no element is created.
                    if (UInt32.TryParse(_imageFormat.SpriteName, out displayId))
                    {
                        uiTexture = GameUI.GetSpriteTextureForClientId(displayId, false);
                        uiShader = true;
                        if (uiTexture != null)
                        {
                            uiMaskTexture = GameUI.GetSpriteTextureForClientId(displayId, true);
                        }
                    }
                    break;
                }
        }

        // Failed to find the sprite
        if (uiTexture == null && (spriteName == null || spriteName == "" || atlas == null))
        {
            Debug.Log("[DynamicWindow:AddImage] ERROR: Sprite not found " + spriteName + ", type: " + spriteType);
            return null;
        }

        GameObject spriteObj = NGUITools.AddChild(_parent);

        float x = (float)_imageFormat.X;
        float y = (float)_imageFormat.Y;
        float width = (float)_imageFormat.Width;
        float height = (float)_imageFormat.Height;

        float opacity = (float)_imageFormat.Opacity;
        // The opacity is clamped to the range 0 to 1. SpriteColor sets only the RGB channels, and
        // opacity still decides the alpha.
        opacity = (float)Math.Max(0, Math.Min(1, opacity));
        Color color = new Color(1f, 1f, 1f, opacity);
        if (_imageFormat.SpriteColor != null && _imageFormat.SpriteColor != "")
        {
            Color _tempColor = NGUIText.ParseColor(_imageFormat.SpriteColor);
            color = new Color(_tempColor.r, _tempColor.g, _tempColor.b, opacity);
        }

        // We are using the texture2d
        if (uiTexture != null)
        {
            // Each textured image gets its own copy of the material, so the hue and mask set on
            // one do not change the others. The hue shader is used whenever a hue or an Object
            // sprite is involved.
            Material textureMaterial = uiShader ? Instantiate(UISpriteTextureMaterial) as Material : Instantiate(UITextureMaterial) as Material;

            UITexture uiSprite = spriteObj.AddComponent<UITexture>();
            uiSprite.pivot = UIWidget.Pivot.TopLeft;
            uiSprite.material = textureMaterial;
            uiSprite.material.mainTexture = uiTexture;
            uiSprite.depth = depth;

            // Set custom properties on the material
            if (uiShader)
            {
                // The hue and mask are set again on every render, because NGUI may swap in its own
                // draw-call material copy. Properties set only once on the assigned material could
                // be lost that way.
                uiSprite.onRender += delegate(Material mat)
                {
                    if (uiMaskTexture != null)
                    {
                        mat.SetTexture("_Mask", uiMaskTexture);
                    }

                    mat.SetTexture("_MainTex", uiTexture);
                    mat.SetInt("_Hue", _imageFormat.SpriteHue);
                };
            }

            // Scale as defined or texture size
            if (width == 0)
            {
                width = uiSprite.material.mainTexture.width;
            }
            if (height == 0)
            {
                height = uiSprite.material.mainTexture.height;
            }

            // Set texture color
            uiSprite.color = color;
        }
        else // Using an atlas
        {
            // Create the element
            UISprite uiSprite = spriteObj.AddComponent<UISprite>();
            uiSprite.pivot = UIWidget.Pivot.TopLeft;

            // Set the sprite
            uiSprite.atlas = atlas;
            uiSprite.spriteName = spriteName;

            uiSprite.type = (spriteType == "Sliced" ? UIBasicSprite.Type.Sliced : UIBasicSprite.Type.Simple);

            UISpriteData atlasSprite = uiSprite.atlas.GetSprite(spriteName);
            if (atlasSprite == null)
            {
                Debug.Log("[DynamicWindow:AddImage] ERROR: Sprite not found " + spriteName + ", type: " + spriteType);
                return null;
            }

            // Calculate the bounding size of the image
            if (spriteType != "Object")
            {
                if (width == 0)
                {
                    width = atlasSprite.width + atlasSprite.paddingLeft + atlasSprite.paddingRight;
                }
                if (height == 0)
                {
                    height = atlasSprite.height + atlasSprite.paddingTop + atlasSprite.paddingBottom;
                }
            }
            else
            {
                if (width == 0)
                {
                    width = atlasSprite.width + atlasSprite.paddingLeft + atlasSprite.paddingRight;
                }
                else
                {
                    width = (atlasSprite.width + atlasSprite.paddingLeft + atlasSprite.paddingRight) * (width / OBJECT_ICON_SIZE);
                }

                if (height == 0)
                {
                    height = atlasSprite.height + atlasSprite.paddingTop + atlasSprite.paddingBottom;
                }
                else
                {
                    height = (atlasSprite.height + atlasSprite.paddingTop + atlasSprite.paddingBottom) * (height / OBJECT_ICON_SIZE);
                }
            }

            // Set sprite color
            uiSprite.color = color;
            uiSprite.depth = depth;
        }

        // Scale and position the sprite
        spriteObj.transform.localPosition = new Vector3(_offsetX + x, -(y + _offsetY), 0);
        if (spriteObj.GetComponent<UIWidget>() == null)
        {
            Debug.Log("WARNING: Using depreciated NGUI localScale.");
            spriteObj.transform.localScale = new Vector3(width, height, 1);
        }
        else
        {
            spriteObj.GetComponent<UIWidget>().height = (int)height;
            spriteObj.GetComponent<UIWidget>().width = (int)width;
        }

        depth++;
        return spriteObj;
    }

    /// <summary>
    /// Configures and creates a user action icon on the window
    /// </summary>
    private GameObject AddUserAction(UserActionFormat _actionFormat, GameObject _parent, float _offsetX, float _offsetY)
    {
        string frameType = _actionFormat.FrameType != null && _actionFormat.FrameType != "" ? _actionFormat.FrameType : "Square";

        GameObject actionFrame = UserActionPrefabs.FirstOrDefault(item => item.name == frameType);
        if (actionFrame == null)
        {
            Debug.Log("Invalid frame type for user action: " + frameType);
            return null;
        }
        GameObject actionObj = NGUITools.AddChild(_parent, actionFrame);

        string actionType = "";
        if (_actionFormat.ActionType != null && _actionFormat.ActionType != "")
        {
            actionType = _actionFormat.ActionType;
        }

        ServerUserAction action = ServerUserAction.Create(actionType);

        action.ServerId = _actionFormat.Id;
        action.ActionType = actionType;

        if (_actionFormat.DisplayName != null && _actionFormat.DisplayName != "")
        {
            action.DisplayName = _actionFormat.DisplayName;
        }

        if (_actionFormat.Tooltip != null && _actionFormat.Tooltip != "")
        {
            action.BaseTooltip = _actionFormat.Tooltip;
        }

        if (_actionFormat.Icon != null && _actionFormat.Icon != "")
        {
            action.IconSprite = _actionFormat.Icon;
        }

        if (_actionFormat.IconText != null && _actionFormat.IconText != "")
        {
            action.IconText = _actionFormat.IconText;
        }

        action.IconObject = _actionFormat.IconObject;

        if (_actionFormat.IconObjectColor != null && _actionFormat.IconObjectColor != "")
        {
            Color _tempColor = NGUIText.ParseColor(_actionFormat.IconObjectColor);
            action.IconObjectColor = _tempColor;
        }
        action.IconObjectHue = _actionFormat.IconObjectHue;
        action.IconCount = (UInt32)_actionFormat.IconCount;

        action.ServerEnabled = _actionFormat.Enabled;

        if (_actionFormat.Command != null && _actionFormat.Command != "")
        {
            action.ServerCommand = _actionFormat.Command;
        }

        action.TargetObject = _actionFormat.TargetObj;

        if (_actionFormat.Requirements != null)
        {
            foreach (RequirementFormat req in _actionFormat.Requirements)
            {
                // double.Parse throws on a StatValue that is not a number.
                action.AddRequirement(req.StatName, double.Parse(req.StatValue));
            }
        }

        float x = (float)_actionFormat.X;
        float y = (float)_actionFormat.Y;
        float width = 48;

        if (_actionFormat.Width != 0)
        {
            width = (float)_actionFormat.Width;
            // The action icon width is clamped to the range 16 to 48 px for the default size, with
            // 64 as the upper limit. 48 is treated as the prefab's base size.
            width = Math.Max(16, Math.Min(OBJECT_ICON_SIZE, width));
        }

        // Scale and position the action frame
        actionObj.transform.localPosition = new Vector3(_offsetX + x, -(y + _offsetY), 0);
        UIWidget uiWidget = actionObj.GetComponent<UIWidget>();
        if (uiWidget == null)
        {
            Debug.Log("WARNING: Using depreciated NGUI localScale.");
            actionObj.transform.localScale = new Vector3(width / 48f, width / 48f, 1);
        }
        else
        {
            uiWidget.height = (int)width;
            uiWidget.width = (int)width;
        }

        // Set some depth on the background because it renders above us :(
        Transform widgetTransform = actionObj.transform.Find("Icon");
        if (widgetTransform != null)
        {
            UIWidget bWidget = widgetTransform.GetComponent<UIWidget>();
            if (bWidget != null)
            {
                bWidget.depth = depth;
            }
        }

        // Set depth for AbilityIcon Components
        Transform uiSpriteIconTransform = actionObj.transform.Find("Icon/IconSprite");
        if (uiSpriteIconTransform != null)
        {
            uiSpriteIconTransform.GetComponent<UISprite>().depth = depth;
        }

        // Set depth for the icon background
        Transform uiSpriteTransform = actionObj.transform.Find("Icon/Background");
        if (uiSpriteTransform != null)
        {
            uiSpriteTransform.GetComponent<UISprite>().depth = depth;
        }

        Transform textureIconTransform = actionObj.transform.Find("Icon/IconObject");
        if (textureIconTransform != null)
        {
            // Textures require +1 depth
            textureIconTransform.GetComponent<UITexture>().depth = depth + 1;
        }

        Transform iconTextTransform = actionObj.transform.Find("Icon/IconText");
        if (iconTextTransform != null)
        {
            iconTextTransform.GetComponent<UILabel>().depth = depth + 2;
        }

        Transform cooldownSliderTransform = actionObj.transform.Find("Icon/CooldownSlider");
        if (cooldownSliderTransform != null)
        {
            cooldownSliderTransform.GetComponent<UISprite>().depth = depth + 3;
        }

        Transform disabledTransform = actionObj.transform.Find("Icon/Disabled");
        if (disabledTransform != null)
        {
            disabledTransform.GetComponent<UISprite>().depth = depth + 4;
        }

        Transform frameTransform = actionObj.transform.Find("Icon/Frame");
        if (frameTransform != null)
        {
            frameTransform.GetComponent<UISprite>().depth = depth + 5;
        }

        Transform frameHoverTransform = actionObj.transform.Find("Icon/FrameHover");
        if (frameHoverTransform != null)
        {
            frameHoverTransform.GetComponent<UISprite>().depth = depth + 6;
        }

        Transform hotkeyTransform = actionObj.transform.Find("Icon/Hotkey");
        if (hotkeyTransform != null)
        {
            hotkeyTransform.GetComponent<UILabel>().depth = depth + 7;
        }

        Transform activatedTransform = actionObj.transform.Find("Icon/Activated");
        if (activatedTransform != null)
        {
            activatedTransform.GetComponent<UISprite>().depth = depth + 8;
        }

        UserActionElement actionComponent = actionObj.GetComponent<UserActionElement>();
        actionComponent.AssignedAction = action;
        actionComponent.IsDraggable = true;

        // Action icons use depths from depth to depth + 8 for their stacked layers: icon, overlay
        // text, cooldown, disabled, frame, hover, hotkey and activated. That takes 9 slots.
        depth += 9;
        return actionObj;
    }

    /// <summary>
    /// Configures and creates a hotbar item icon on the window
    /// </summary>
    private GameObject AddHotbarAction(HotbarActionFormat _actionFormat, GameObject _parent, float _offsetX, float _offsetY)
    {
        string frameType = _actionFormat.FrameType != null && _actionFormat.FrameType != "" ? _actionFormat.FrameType : "Square";

        GameObject actionFrame = UserActionPrefabs.FirstOrDefault(item => item.name == frameType);
        if (actionFrame == null)
        {
            Debug.LogError("Invalid frame type for user action: " + frameType);
            return null;
        }

        GameObject actionObj = NGUITools.AddChild(_parent, actionFrame);

        // Adjust depth of all contained panels relative to the window. This is necessary because NGUI sorts objects by depth before panels. 
        // This causes scrollView panels to render under their contents when a scroll view is housed in a dynamic window. This code fixes it.
        UIPanel[] panels = actionObj.GetComponentsInChildren<UIPanel>();
        if (panels.Length > 0)
        {
            // Panel depths are offset by the window panel's depth. NGUI sorts by panel before
            // widget depth, so without this, nested scroll panels would render beneath the
            // window's contents.
            int panelDepth = GetComponent<UIPanel>().depth; // Depth of the window
            foreach (UIPanel panel in panels)
            {
                panel.depth = panelDepth + panel.depth; // Increment the depth of each panel of the scroll view by the depth of the window.
            }
        }

        // Set name to action type to the name of the prefab.
        actionObj.name = actionFrame.name;

        // The server's hotbar slot numbers start at 1, while HotbarItemAction's slot numbers start
        // at 0. Slot 0 would become -1.
        HotbarItemAction action = new HotbarItemAction((int)_actionFormat.HotbarSlot - 1);

        // Position and scale the action frame.
        float x = (float)_actionFormat.X;
        float y = (float)_actionFormat.Y;
        float defaultWidth = 48;
        // Diamond frames default to the 64 px object icon size so object icons can fill them.
        // Other frames use 48 px. The width is clamped between 16 and that default.
        if (frameType == "Diamond")
        {
            defaultWidth = OBJECT_ICON_SIZE; // Allow object icons 
        }
        float width = defaultWidth;

        if (_actionFormat.Width != 0)
        {
            width = (float)_actionFormat.Width;
            width = (float)Math.Max(16, Math.Min(defaultWidth, width));
        }

        actionObj.transform.localPosition = new Vector3(_offsetX + x, -(y + _offsetY), 0);
        UIWidget uiWidget = actionObj.GetComponent<UIWidget>();
        if (uiWidget == null)
        {
            actionObj.transform.localScale = new Vector3(width / defaultWidth, width / defaultWidth, 1);
        }
        else
        {
            uiWidget.height = (int)width;
            uiWidget.width = (int)width;
        }

        // Set depth for AbilityIcon Components
        Transform uiSpriteIconTransform = actionObj.transform.Find("Icon/IconSprite");
        if (uiSpriteIconTransform != null)
        {
            uiSpriteIconTransform.GetComponent<UISprite>().depth = depth;
        }

        Transform textureIconTransform = actionObj.transform.Find("Icon/IconObject");
        if (textureIconTransform != null)
        {
            textureIconTransform.GetComponent<UITexture>().depth = depth;
        }

        Transform cooldownSliderTransform = actionObj.transform.Find("Icon/CooldownSlider");
        if (cooldownSliderTransform != null)
        {
            cooldownSliderTransform.GetComponent<UISprite>().depth = depth + 1;
        }

        Transform disabledTransform = actionObj.transform.Find("Icon/Disabled");
        if (disabledTransform != null)
        {
            disabledTransform.GetComponent<UISprite>().depth = depth + 2;
        }

        Transform frameTransform = actionObj.transform.Find("Icon/Frame");
        if (frameTransform != null)
        {
            frameTransform.GetComponent<UISprite>().depth = depth + 3;
        }

        Transform frameHoverTransform = actionObj.transform.Find("Icon/FrameHover");
        if (frameHoverTransform != null)
        {
            frameHoverTransform.GetComponent<UISprite>().depth = depth + 4;
        }

        Transform hotkeyTransform = actionObj.transform.Find("Icon/Hotkey");
        if (hotkeyTransform != null)
        {
            hotkeyTransform.GetComponent<UILabel>().depth = depth + 5;
        }
        
        // The number displayed in the top-right corner, displays the hotbar item number.
        Transform slotTextTransform = actionObj.transform.Find("Icon/SlotText");
        if (slotTextTransform != null)
        {
            slotTextTransform.GetComponent<UILabel>().depth = depth + 6;
        }

        UserActionElement actionComponent = actionObj.GetComponent<UserActionElement>();
        actionComponent.AssignedAction = action;
        actionComponent.IsDraggable = _actionFormat.Draggable;

        // Hotbar icons use seven layered depths, from depth to depth + 6.
        depth += 7;
        return actionObj;
    }

    /// <summary>
    /// Configures and creates a scroll window on the window
    /// </summary>
    /// <param name="_scrollWindowFormat">Scroll window format.</param>
    /// <param name="_parent">Parent object to attach the window element to.</param>
    private void AddScrollWindow(ScrollWindowFormat _scrollWindowFormat, GameObject _parent, float _offsetX, float _offsetY)
    {
        GameObject scrollWindowObj = NGUITools.AddChild(_parent, ScrollWindowPrefab);

        float x = (float)_scrollWindowFormat.X;
        float y = (float)_scrollWindowFormat.Y;
        scrollWindowObj.transform.localPosition = new Vector3(_offsetX + x, -(y + _offsetY), 0);

        float width = (float)_scrollWindowFormat.Width;
        float height = (float)_scrollWindowFormat.Height;
        float elementHeight = (float)_scrollWindowFormat.ElementHeight;

        DynamicWindowScrollWindow scrollWindow = scrollWindowObj.GetComponent<DynamicWindowScrollWindow>();
        scrollWindow.Width = width;
        scrollWindow.Height = height;
        scrollWindow.ElementHeight = elementHeight;

        // The scroll window gets its own panel one step above the window panel, so its clipped
        // contents draw over the window. UpdateDepth moves this offset along whenever the window
        // is reordered.
        scrollWindowObj.GetComponent<UIPanel>().depth = GetComponent<UIPanel>().depth + 1;

        // Add all of the scroll elements
        if (_scrollWindowFormat.ScrollElements != null)
        {
            int elementNumber = 0;
            if (_scrollWindowFormat.ScrollElements != null)
            {
                foreach (ScrollElementFormat _element in _scrollWindowFormat.ScrollElements)
                {
                    GameObject scrollWindowElement = NGUITools.AddChild(scrollWindowObj);
                    scrollWindowElement.name = "ScrollElement" + elementNumber;

                    // Add all scroll element children
                    if (_element.Elements != null)
                    {
                        foreach (WindowElementFormat _windowElementFormat in _element.Elements)
                        {
                            if (_windowElementFormat is ButtonFormat)
                            {
                                ButtonFormat _buttonFormat = (ButtonFormat)_windowElementFormat;
                                AddButton(_buttonFormat, scrollWindowElement, 0, 0);
                            }
                            else if (_windowElementFormat is LabelFormat)
                            {
                                LabelFormat _labelFormat = (LabelFormat)_windowElementFormat;
                                AddLabel(_labelFormat, scrollWindowElement, 0, 0);
                            }
                            else if (_windowElementFormat is ImageFormat)
                            {
                                ImageFormat _imageFormat = (ImageFormat)_windowElementFormat;
                                AddImage(_imageFormat, scrollWindowElement, 0, 0);
                            }
                            else if (_windowElementFormat is UserActionFormat)
                            {
                                UserActionFormat _actionFormat = (UserActionFormat)_windowElementFormat;
                                AddUserAction(_actionFormat, scrollWindowElement, 0, 0);
                            }
                            else if (_windowElementFormat is HotbarActionFormat)
                            {
                                HotbarActionFormat _actionFormat = (HotbarActionFormat)_windowElementFormat;
                                AddHotbarAction(_actionFormat, scrollWindowElement, 0, 0);
                            }
                            else if (_windowElementFormat is TextFieldFormat)
                            {
                                TextFieldFormat _txtFieldFormat = (TextFieldFormat)_windowElementFormat;
                                AddTextField(_txtFieldFormat, scrollWindowElement, 0, 0);
                            }
                            else if (_windowElementFormat is PortraitFormat)
                            {
                                PortraitFormat _portraitFormat = (PortraitFormat)_windowElementFormat;
                                AddPortrait(_portraitFormat, scrollWindowElement, 0, 0);
                            }
                            else if (_windowElementFormat is ScrollWindowFormat)
                            {
                                ScrollWindowFormat _scrollFormat = (ScrollWindowFormat)_windowElementFormat;
                                AddScrollWindow(_scrollFormat, scrollWindowElement, 0, 0);
                            }
                            else if (_windowElementFormat is ProgressBarFormat)
                            {
                                ProgressBarFormat _progressBarFormat = (ProgressBarFormat)_windowElementFormat;
                                AddProgressBar(_progressBarFormat, scrollWindowElement, 0, 0);
                            }
                            else if (_windowElementFormat is StatBarFormat)
                            {
                                StatBarFormat _statBarFormat = (StatBarFormat)_windowElementFormat;
                                AddStatBar(_statBarFormat, scrollWindowElement, 0, 0);
                            }
                            else if (_windowElementFormat is SkillSliderFormat)
                            {
                                SkillSliderFormat _skillSliderFormat = (SkillSliderFormat)_windowElementFormat;
                                AddSkillSlider(_skillSliderFormat, scrollWindowElement, 0, 0);
                            }
                            

                            // Re-add scrollwheel events on all DynamicWindow elements
                            foreach (BoxCollider collider in scrollWindowElement.GetComponentsInChildren<BoxCollider>())
                            {
                                var eventListener = collider.GetComponent<UIEventListener>();
                                if (!eventListener)
                                {
                                    eventListener = collider.gameObject.AddComponent<UIEventListener>();
                                }

                                // Elements with colliders would take the mouse wheel for
                                // themselves. Sending their scroll events on to the scroll window
                                // keeps wheel scrolling working when the pointer is over a button
                                // or label inside it.
                                eventListener.onScroll = scrollWindow.OnScroll;
                            }

                        }
                    }

                    // The element is registered with the scroll window only after all its children
                    // exist, so the scroll window can measure the finished element.
                    scrollWindow.AddElement(scrollWindowElement.transform);

                    elementNumber++;
                }
            }
        }

        depth++;
    }

    /// <summary>
    /// Configures and creates a subwindow (panel) on the window
    /// </summary>
    /// <param name="_subwindowFormat">Subwindow format.</param>
    private void AddSubwindow(SubwindowFormat _subwindowFormat, GameObject _parent, float _offsetX, float _offsetY)
    {
        GameObject subwindowObj = new GameObject();
        subwindowObj.transform.parent = _parent.transform;
        subwindowObj.layer = LayerMask.NameToLayer("NGUI");
        subwindowObj.transform.localRotation = Quaternion.identity;
        subwindowObj.transform.localScale = new Vector3(1, 1, 1);

        float x = (float)_subwindowFormat.X;
        float y = (float)_subwindowFormat.Y;
        subwindowObj.transform.localPosition = new Vector3(_offsetX + x, -(y + _offsetY), 0);

        // This bumps the depth once before the children are built, so the subwindow's block starts
        // above the previous element.
        depth += 1;

        int originalDepth = depth;

        if (_subwindowFormat.Elements != null)
        {
            foreach (WindowElementFormat _windowElementFormat in _subwindowFormat.Elements)
            {
                if (_windowElementFormat is ButtonFormat)
                {
                    ButtonFormat _buttonFormat = (ButtonFormat)_windowElementFormat;
                    AddButton(_buttonFormat, subwindowObj, 0, 0);

                }
                else if (_windowElementFormat is LabelFormat)
                {
                    LabelFormat _labelFormat = (LabelFormat)_windowElementFormat;
                    AddLabel(_labelFormat, subwindowObj, 0, 0);
                }
                else if (_windowElementFormat is ImageFormat)
                {
                    ImageFormat _imageFormat = (ImageFormat)_windowElementFormat;
                    AddImage(_imageFormat, subwindowObj, 0, 0);
                }
                else if (_windowElementFormat is UserActionFormat)
                {
                    UserActionFormat _actionFormat = (UserActionFormat)_windowElementFormat;
                    AddUserAction(_actionFormat, subwindowObj, 0, 0);
                }
                else if (_windowElementFormat is HotbarActionFormat)
                {
                    HotbarActionFormat _actionFormat = (HotbarActionFormat)_windowElementFormat;
                    AddHotbarAction(_actionFormat, subwindowObj, 0, 0);
                }
                else if (_windowElementFormat is TextFieldFormat)
                {
                    TextFieldFormat _txtFieldFormat = (TextFieldFormat)_windowElementFormat;
                    AddTextField(_txtFieldFormat, subwindowObj, 0, 0);
                }
                else if (_windowElementFormat is PortraitFormat)
                {
                    PortraitFormat _portraitFormat = (PortraitFormat)_windowElementFormat;
                    AddPortrait(_portraitFormat, subwindowObj, 0, 0);
                }
                else if (_windowElementFormat is ScrollWindowFormat)
                {
                    ScrollWindowFormat _scrollFormat = (ScrollWindowFormat)_windowElementFormat;
                    AddScrollWindow(_scrollFormat, subwindowObj, 0, 0);
                }
                else if (_windowElementFormat is ProgressBarFormat)
                {
                    ProgressBarFormat _progressBarFormat = (ProgressBarFormat)_windowElementFormat;
                    AddProgressBar(_progressBarFormat, subwindowObj, 0, 0);
                }
                else if (_windowElementFormat is StatBarFormat)
                {
                    StatBarFormat _statBarFormat = (StatBarFormat)_windowElementFormat;
                    AddStatBar(_statBarFormat, subwindowObj, 0, 0);
                }
                else if (_windowElementFormat is SkillSliderFormat)
                {
                    SkillSliderFormat _skillSliderFormat = (SkillSliderFormat)_windowElementFormat;
                    AddSkillSlider(_skillSliderFormat, subwindowObj, 0, 0);
                }



            }   
        }

        // Each subwindow reserves a block of 100 depth values starting at the depth it entered
        // with. Elements after the subwindow start past that block, so they stay above it however
        // many children it held. If a subwindow's children use more than 100 slots, they overlap
        // whatever follows.
        depth = originalDepth + 100;
    }


    /// <summary>
    /// Configures and creates a character portrait element on the window
    /// </summary>
    private GameObject AddPortrait(PortraitFormat _portraitFormat, GameObject _parent, float _offsetX, float _offsetY)
    {
        GameObject portraitObj = NGUITools.AddChild(_parent, PortraitPrefab);

        float x = (float)_portraitFormat.X;
        float y = (float)_portraitFormat.Y;
        portraitObj.transform.localPosition = new Vector3(_offsetX + x, -(y + _offsetY), 0);

        UInt64 target = _portraitFormat.TargetObject;
        portraitObj.name = "Portrait" + target;

        float width = (float)_portraitFormat.Width;
        float height = (float)_portraitFormat.Height;
        string portraitType = _portraitFormat.PortraitType != null ? _portraitFormat.PortraitType : "";

        portraitObj.GetComponent<DynamicWindowPortraitElement>().Initialize(width, height, depth, _portraitFormat.TargetObject, this, portraitType, _portraitFormat.ShowEquipment);

        depth++;
        return portraitObj;
    }

    /// <summary>
    /// Configures and creates a map element on the window
    /// </summary>
    /// <param name="_mapFormat">Map format.</param>
    /// <param name="_parent">Parent object to attach the window element to.</param>
    private GameObject AddMapElement(MapElementFormat _mapFormat, GameObject _parent, float _offsetX, float _offsetY)
    {
        GameObject mapObj = NGUITools.AddChild(_parent, MapPrefab);

        float x = (float)_mapFormat.X;
        float y = (float)_mapFormat.Y;
        mapObj.transform.localPosition = new Vector3(_offsetX + x, -(y + _offsetY), 0);

        string mapName = _mapFormat.MapName;
        if (mapName == null || mapName == "")
        {
            if (ApplicationController.Instance != null)
            {
                mapName = ApplicationController.Instance.MapName;
            }
        }
        // The object name uses the server's MapName even when that is empty, not the fallback map
        // name chosen above.
        mapObj.name = "Map" + _mapFormat.MapName;

        float width = (float)_mapFormat.Width;
        float height = (float)_mapFormat.Height;

        List<MapIconEntry> allIcons = new List<MapIconEntry>();
        if (_mapFormat.MapIcons != null)
        {
            foreach (MapIconFormat iconFormat in _mapFormat.MapIcons)
            {
                MapIconEntry iconEntry = new MapIconEntry()
                {
                    ButtonId = iconFormat.Id,
                    SpriteName = iconFormat.SpriteName,
                    Location = new Vector2(iconFormat.IconLocation.X, iconFormat.IconLocation.Z),
                    Tooltip = iconFormat.Tooltip
                };

                if (iconFormat.Width != 0)
                {
                    iconEntry.Width = (int)iconFormat.Width;
                }

                if (iconFormat.Height != 0)
                {
                    iconEntry.Height = (int)iconFormat.Height;
                }

                allIcons.Add(iconEntry);
            }
        }

        DynamicWindowMapElement mapElement = mapObj.GetComponent<DynamicWindowMapElement>();
        mapElement.Initialize(width, height, mapName, _mapFormat.ShowPlayer, _mapFormat.ShowDynamicMarkers, allIcons, this, depth, _mapFormat.SubMaps);

        // Map buttons use 3 depth
        depth += 3;
        return mapObj;
    }

    /// <summary>
    /// Configures and creates a text field on the window
    /// </summary>
    /// <param name="_textFieldFormat">Text field format.</param>
    /// <param name="_parent">Parent object to attach the window element to.</param>
    private GameObject AddTextField(TextFieldFormat _textFieldFormat, GameObject _parent, float _offsetX, float _offsetY)
    {
        // Create the text field object and position it
        GameObject textFieldObj = NGUITools.AddChild(_parent, TextFieldPrefab);
        float x = (float)_textFieldFormat.X;
        float y = (float)_textFieldFormat.Y;
        textFieldObj.transform.localPosition = new Vector3(_offsetX + x, -(y + _offsetY), 0);

        string fieldId = _textFieldFormat.FieldId;
        string initialText = _textFieldFormat.InitialText != null ? _textFieldFormat.InitialText : "";

        // Name the text field, so one can find this field through the ID
        textFieldObj.name = "TextField" + fieldId;

        // Initialize the text field with and id and the maximum height and width extent
        float width = (float)_textFieldFormat.Width;
        float height = (float)_textFieldFormat.Height;
        DynamicWindowTextField dwTextField = textFieldObj.GetComponent<DynamicWindowTextField>();
        dwTextField.Initialize(width, height, fieldId, initialText, this, depth);
        // Every text field's id and current text are sent with each window response, in the order
        // the fields were created.
        allFieldElements.Add(dwTextField);

        depth += 2; // Text field has 1 background (+1 counts as a full depth).
        return textFieldObj;
    }

    /// <summary>
    /// Configures and creates a statbar on the window
    /// </summary>
    private GameObject AddStatBar(StatBarFormat _statBarFormat, GameObject _parent, float _offsetX, float _offsetY)
    {
        GameObject statBarObj = NGUITools.AddChild(_parent, StatBarPrefab);

        float x = (float)_statBarFormat.X;
        float y = (float)_statBarFormat.Y;
        float width = (float)_statBarFormat.Width;
        float height = (float)_statBarFormat.Height;

        string statName = _statBarFormat.StatName;
        string barColor = _statBarFormat.BarColor;

        statBarObj.transform.localPosition = new Vector3(_offsetX + x, -_offsetY - y, 0);
        statBarObj.name = "StatBar" + statName;

        statBarObj.GetComponent<DynamicWindowStatBar>().Initialize(width, height, depth, statName, barColor, _statBarFormat.TargetMob, _statBarFormat.IsVertical, this);

        depth += 3;
        return statBarObj;
    }

    /// <summary>
    /// Configures and creates a progressbar on the window
    /// </summary>
    private GameObject AddProgressBar(ProgressBarFormat _progressBarFormat, GameObject _parent, float _offsetX, float _offsetY)
    {
        GameObject progressBarObj = NGUITools.AddChild(_parent, ProgressBarPrefab);

        float x = (float)_progressBarFormat.X;
        float y = (float)_progressBarFormat.Y;
        float width = (float)_progressBarFormat.Width;
        float height = (float)_progressBarFormat.Height;

        string label = _progressBarFormat.Label != null ? _progressBarFormat.Label : "";
        string barColor = _progressBarFormat.BarColor != null ? _progressBarFormat.BarColor : "";

        progressBarObj.transform.localPosition = new Vector3(_offsetX + x, -(y + _offsetY), 0);
        progressBarObj.name = "ProgressBar" + label;

        progressBarObj.GetComponent<DynamicWindowProgressBar>().Initialize(width, height, depth, label, _progressBarFormat.Duration, 
            _progressBarFormat.HideOnComplete, barColor);

        // A progress bar uses four depths for its layered widgets.
        depth += 4;
        return progressBarObj;
    }

    /// <summary>
    /// Configures and creates a skillslider on the window
    /// </summary>
    private GameObject AddSkillSlider(SkillSliderFormat _skillSliderFormat, GameObject _parent, float _offsetX, float _offsetY)
    {
        GameObject skillSliderObj = NGUITools.AddChild(_parent, SkillSliderPrefab);

        float x = (float)_skillSliderFormat.X;
        float y = (float)_skillSliderFormat.Y;

        skillSliderObj.transform.localPosition = new Vector3(_offsetX + x, -(y + _offsetY), 0);
        skillSliderObj.name = "SkillSlider" + _skillSliderFormat.SkillName;

        float width = (float)_skillSliderFormat.Width;

        skillSliderObj.GetComponent<DynamicWindowSkillSlider>().Initialize(x, y, width, _skillSliderFormat.SkillName, depth,
            (float)_skillSliderFormat.CurrentGainCap, (float)_skillSliderFormat.MaxSkillGained, this);

        depth += 2;
        return skillSliderObj;
    }


    /// <summary>
    /// Configures and creates a container scene on the window
    /// </summary>
    private GameObject AddContainerScene(ContainerSceneFormat _containerSceneFormat, GameObject _parent, float _offsetX, float _offsetY)
    {
        GameObject containerSceneObj = NGUITools.AddChild(_parent, ContainerScenePrefab);

        float x = (float)_containerSceneFormat.X;
        float y = (float)_containerSceneFormat.Y;

        containerSceneObj.transform.localPosition = new Vector3(_offsetX + x, -(y + _offsetY), 0);

        DynamicWindowContainerElement containerElement = containerSceneObj.GetComponent<DynamicWindowContainerElement>();
        containerElement.Initialize(_containerSceneFormat.TargetObject, (float)_containerSceneFormat.Width, (float)_containerSceneFormat.Height, this, depth);
        depth += 1;
        allContainerElements.Add(containerElement);

        return containerSceneObj;
    }

    #endregion

    /// <summary>
    /// Parse the DynamicWindowFormat message into an actual UI window.
    /// </summary>
    private void ParseFormat(DynamicWindowFormat _windowFormat, bool _wasOpen)
    {
        float panelMargin = 0;
        float barHeight = 0;

        allButtons.Clear();

        GameObject windowFrame = null;

        // Add window frame
        windowFrame = NGUITools.AddChild(gameObject, GetPrefabByName(_windowFormat.WindowType, WindowFramePrefabs));
        if (windowFrame != null)
        {
            string title = _windowFormat.Title != null ? _windowFormat.Title : "";
            frameComp = windowFrame.GetComponent<DynamicWindowDefaultWindowFrame>();
            frameComp.Initialize(title, (float)_windowFormat.Width, (float)_windowFormat.Height, this);

            panelMargin = frameComp.FrameMargin;
            barHeight = frameComp.TitleBarHeight;
        }

        // Snag positions, but only if the window isn't already open. This keeps it from repositioning every update
        int startX = (int)_windowFormat.StartX;
        // Server Y grows downward, but NGUI local Y grows upward, so the value is negated. Every
        // element position below also negates its Y the same way.
        int startY = -(int)_windowFormat.StartY;
        string anchor = _windowFormat.WindowAnchor != null && _windowFormat.WindowAnchor != "" ? _windowFormat.WindowAnchor : "None";
        // When the window is rebuilt while already open, it keeps the position the user dragged it
        // to. A start position of 0,0 with no anchor means the panel manager decides where it
        // goes.
        if (!_wasOpen)
        {
            if (startX != 0 || startY != 0 || anchor != "None")
            {
                FloatingPanelManager.Instance.UpdatePanelPos(PanelId, startX, startY, isFixed, GetAnchorFromString(anchor));
                transform.localPosition = new Vector3(startX, startY);
            }
        }

        if (_windowFormat.WindowElements != null)
        {

            foreach (WindowElementFormat _windowElementFormat in _windowFormat.WindowElements)
            {
                if (_windowElementFormat is ButtonFormat)
                {
                    ButtonFormat _buttonFormat = (ButtonFormat)_windowElementFormat;
                    AddButton(_buttonFormat, gameObject, panelMargin, barHeight);

                }
                else if (_windowElementFormat is LabelFormat)
                {
                    LabelFormat _labelFormat = (LabelFormat)_windowElementFormat;
                    AddLabel(_labelFormat, gameObject, panelMargin, barHeight);
                }
                else if (_windowElementFormat is ImageFormat)
                {
                    ImageFormat _imageFormat = (ImageFormat)_windowElementFormat;
                    AddImage(_imageFormat, gameObject, panelMargin, barHeight);
                }
                else if (_windowElementFormat is UserActionFormat)
                {
                    UserActionFormat _actionFormat = (UserActionFormat)_windowElementFormat;
                    AddUserAction(_actionFormat, gameObject, panelMargin, barHeight);
                }
                else if (_windowElementFormat is HotbarActionFormat)
                {
                    HotbarActionFormat _actionFormat = (HotbarActionFormat)_windowElementFormat;
                    AddHotbarAction(_actionFormat, gameObject, panelMargin, barHeight);
                }
                else if (_windowElementFormat is TextFieldFormat)
                {
                    TextFieldFormat _txtFieldFormat = (TextFieldFormat)_windowElementFormat;
                    AddTextField(_txtFieldFormat, gameObject, panelMargin, barHeight);
                }
                else if (_windowElementFormat is PortraitFormat)
                {
                    PortraitFormat _portraitFormat = (PortraitFormat)_windowElementFormat;
                    AddPortrait(_portraitFormat, gameObject, panelMargin, barHeight);
                }
                else if (_windowElementFormat is ScrollWindowFormat)
                {
                    ScrollWindowFormat _scrollFormat = (ScrollWindowFormat)_windowElementFormat;
                    AddScrollWindow(_scrollFormat, gameObject, panelMargin, barHeight);
                }
                else if (_windowElementFormat is SubwindowFormat)
                {
                    GameObject subwindowParent = gameObject;
                    DynamicWindowCharacterWindowFrame characterWindowFrame = frameComp as DynamicWindowCharacterWindowFrame;
                    if(characterWindowFrame)
                    {
                       
                        // On a character window frame, the first subwindow goes into the left
                        // frame and the second into the right frame. Any later subwindow stays on
                        // the window itself. subWindowIndex is never reset here, so the count
                        // carries across every ParseFormat call on this object.
                        if (subWindowIndex == 0)
                            subwindowParent = characterWindowFrame.LeftFrame.transform.Find("SubwindowParent").gameObject;
                        else if (subWindowIndex == 1)
                            subwindowParent = characterWindowFrame.RightFrame.transform.Find("SubwindowParent").gameObject;
                    }
                    SubwindowFormat _subFormat = (SubwindowFormat)_windowElementFormat;
                    AddSubwindow(_subFormat, subwindowParent, panelMargin, barHeight);

                    subWindowIndex++;

                }
                else if (_windowElementFormat is MapElementFormat)
                {
                    MapElementFormat _mapFormat = (MapElementFormat)_windowElementFormat;
                    AddMapElement(_mapFormat, gameObject, panelMargin, barHeight);
                }
                else if (_windowElementFormat is StatBarFormat)
                {
                    StatBarFormat _statBarFormat = (StatBarFormat)_windowElementFormat;
                    AddStatBar(_statBarFormat, gameObject, panelMargin, barHeight);
                }
                else if (_windowElementFormat is ProgressBarFormat)
                {
                    ProgressBarFormat _progressBarFormat = (ProgressBarFormat)_windowElementFormat;
                    AddProgressBar(_progressBarFormat, gameObject, panelMargin, barHeight);
                }
                else if (_windowElementFormat is SkillSliderFormat)
                {
                    SkillSliderFormat _skillSliderFormat = (SkillSliderFormat)_windowElementFormat;
                    AddSkillSlider(_skillSliderFormat, gameObject, panelMargin, barHeight);
                }
                else if (_windowElementFormat is ContainerSceneFormat)
                {
                    ContainerSceneFormat _containerSceneFormat = (ContainerSceneFormat)_windowElementFormat;
                    AddContainerScene(_containerSceneFormat, gameObject, panelMargin, barHeight);
                }
               
            }
        }

        // Initialize the window frame after child objects have been created
        if (windowFrame != null)
        {
            // PostInit has to run after all child elements exist, because the frame may size or
            // lay out around them.
            frameComp = windowFrame.GetComponent<DynamicWindowDefaultWindowFrame>();
            frameComp.PostInit();
        }
    }

    /// <summary>
    /// Called when a button is activated.
    /// </summary>
    /// <param name="_go">The GameObject that was clicked. Same reference as the button the element is attached to.
    /// Name should refer to the element index.</param>
    public void OnButtonClicked(GameObject _go)
    {
        // The button's GameObject name is its index into allButtons, set when the button was
        // built, so renaming a button object breaks this lookup. A non-numeric name makes
        // int.Parse throw.
        int buttonIndex = int.Parse(_go.name);
        ButtonFormat _buttonFormat = allButtons[buttonIndex];

        bool playSound = false;

        // Callback fragments
        if (_buttonFormat.ReturnId != null && _buttonFormat.ReturnId != "" && windowCallback != null)
        {
            playSound = true;
            windowCallback(targetId, windowId, _buttonFormat.ReturnId, GetFieldData());
        }

        // Command fragments
        if (_buttonFormat.ServerCommand != null && _buttonFormat.ServerCommand != "")
        {
            playSound = true;

            // '$' indicates a client-side command.
            if (_buttonFormat.ServerCommand.StartsWith("$"))
            {
                // A leading '$' marks the command as client-side and keeps it from being sent to
                // the server. Only "$target <id>" is recognised. Any other form does nothing.
                HandleClientCommand(_buttonFormat.ServerCommand.Substring(1));
            }
            // Otherwise, send to server.
            else
            {
                ApplicationController.Instance.ClientModule.SendScriptCommand(_buttonFormat.ServerCommand, 0ul);
            }
        }

        // Close the window
        if (_buttonFormat.CloseOnClick)
        {
            OnCloseClicked(_go);
        }
        else if (playSound)
        {
            // Call optional UI
            UISound.OnMouseClick();
        }

        // The tooltip is cleared in case the button is destroyed or changes while the pointer is
        // still over it.
        Tooltip.ShowText("", "", null);
    }

    /// <summary>
    /// Called when the close button is pressed.
    /// </summary>
    /// <param name="_go">The GameObject that was clicked. Same reference as the parent window.</param>
    public void OnCloseClicked(GameObject _go)
    {
        UISound.OnWindowClose();

        // Send close response
        if (windowCallback != null)
        {
            // An empty result tells the server the window was closed instead of a button being
            // used. The field data goes along with it.
            windowCallback(targetId, windowId, "", GetFieldData());
        }

        CloseWindow();

        Tooltip.ShowText("", "", null);
    }

    public void OnButtonMouseOver(GameObject _go)
    {
        // Play the hover sound if the button has any response
        int buttonIndex = int.Parse(_go.name);
        ButtonFormat _buttonFormat = allButtons[buttonIndex];
        if ((_buttonFormat.ReturnId != null && _buttonFormat.ReturnId != "" && windowCallback != null)
            || (_buttonFormat.ServerCommand != null && _buttonFormat.ServerCommand != ""))
        {
            UISound.OnMouseHover();
        }

        // display tooltip
        string tooltipString = allButtons[buttonIndex].Tooltip;
        if (tooltipString != null && tooltipString != "")
        {
            // Tooltip timer tokens are counted down by the time since the window was built. That
            // way they stay current without the server resending the window.
            tooltipString = UnityUtil.TryTokenizeTimer(tooltipString, DateTime.UtcNow - lastUpdate);
            Tooltip.ShowText(tooltipString, "", null);
        }
        else
        {
            Tooltip.ShowText("", "", null);
        }
    }

    public void OnButtonMouseOut(GameObject _go)
    {
        Tooltip.ShowText("", "", null);
    }

    /// <summary>
    /// Sends a response for this window through the window callback.
    /// </summary>
    /// <param name="buttonId">Result value the server is expecting.</param>
    /// <param name="fieldData">Optional field data to send along.</param>
    public void SendWindowResponse(string buttonId, KeyValuePair<string, string>[] fieldData = null)
    {
        if (windowCallback != null)
        {
            windowCallback(targetId, windowId, buttonId, fieldData);
        }
    }

    /// <summary>
    /// Check if the mouse is over the whole window BEFORE checking its contents.
    /// This is included so a rectangular window can be circumvented for window content handling,
    /// such as icons and buttons that extend partially past the window to allow for room to read
    /// window contents.
    /// </summary>
    /// <returns><c>true</c>, if mouse over panel was ised, <c>false</c> otherwise.</returns>
    /// <param name="_mousePosition">Mouse position in screen space.</param>
    public override bool IsMouseOverPanel(Vector3 _mousePosition)
    {
        Vector3 mousePosWorld = GetPosInWindow(_mousePosition);

        return frameComp.IsMouseOverPanel(mousePosWorld);
    }

    /// <summary>
    /// Similar to FloatingPanel's UpdateDepth but includes rendered objects so alignment is not incorrect.
    /// </summary>
    /// <param name="_newDepth">The new depth to set the window to.</param>
    public override void UpdateDepth(int _newDepth)
    {
        // Store the old depth value to calculate a final offset
        UIPanel mainPanel = GetComponent<UIPanel>();
        int oldDepth = mainPanel.depth;

        // Update base window depth
        base.UpdateDepth(_newDepth);

        // Calculate the offset of the new depth
        int depthOffset = mainPanel.depth - oldDepth;

        // Apply depth offset to all other panels renders
        foreach (UIPanel uiPanel in GetComponentsInChildren<UIPanel>(true))
        {
            if (mainPanel != uiPanel)
            {
                uiPanel.depth += depthOffset;
            }
        }
    }

    /// <summary>
    /// Checks whether the mouse is over any container scene element of the window.
    /// </summary>
    /// <returns><c>true</c>, if mouse is over a container element in a window, <c>false</c> otherwise.</returns>
    public bool IsMouseOverContainerElement()
    {
        foreach (DynamicWindowContainerElement element in allContainerElements)
        {
            if (element.IsMouseOverElement())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// For updating child UI elements such as active Container windows.
    /// </summary>
    public override void PanelUpdate(FloatingPanel _activePanel)
    {
        // If we are the active panel, update container elements
        if (_activePanel == this)
        {
            foreach (DynamicWindowContainerElement element in allContainerElements)
            {
                element.ElementUpdate();
            }
        }
        
        base.PanelUpdate(_activePanel);
    }

    /// <summary>
    /// Simple override to prevent dragging in specific cases.
    /// </summary>
    public override void StartDragging()
    {
        // Dragging is blocked while the pointer is over a container scene, so drags inside the
        // scene go to its contents and do not move the window.
        if(IsMouseOverContainerElement())
        {
            return;
        }

        base.StartDragging();
    }

    /// <summary>
    /// Gets the current button/text field states.
    /// </summary>
    /// <returns>The field data.</returns>
    private KeyValuePair<string, string>[] GetFieldData()
    {
        // Callback fragments
        if (allFieldElements.Count > 0)
        {
            KeyValuePair<string, string>[] fieldData = allFieldElements.Select(item => new KeyValuePair<string, string>(item.FieldId, item.FieldStr)).ToArray();

            return fieldData;
        }

        return null;
    }

    /// <summary>
    /// Handles the client command from a DynamicWindowFormat.
    /// </summary>
    /// <param name="_command">Command data without the leading '$'.</param>
    private void HandleClientCommand(string _command)
    {
        // $target Mob
        string[] commands = _command.Split(' ');
        // Split on single spaces means extra spaces produce more parts, so the command no longer
        // matches.
        if (commands.Length == 2 && commands[0] == "target")
        {
            UInt64 targetObjId;
            if (UInt64.TryParse(commands[1], out targetObjId))
            {
                MobileInstance targetInstance = ClientObjectManager.Instance.GetMobileObjectById(targetObjId);
                if (targetInstance != null)
                {
                    targetInstance.HandleMouseUp();
                }
            }
        }
    }
}

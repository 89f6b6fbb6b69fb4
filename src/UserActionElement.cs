#region

using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#endregion

/// <summary>
///     Represents an action that can be taken by the user on the client to interact with the server.
///     These include clicking on buttons that appear in the interface or pressing predefined keys on the keyboard.
/// </summary>
public class UserActionElement : MonoBehaviour
{
    /// <summary>
    /// Inspector-set frame sprite set; Name is the lookup key UpdateAppearance builds from
    /// "Default" or "Silver", plus "Hotkey" when a single-character key is mapped.
    /// </summary>
    [System.Serializable]
    public class FrameSprites
    {
        public string Name;
        public string Default;
        public string Hover;
        public string Click;
        public string Disabled;
    }

    /// <summary>
    /// Searched by Name on every appearance update; when no entry matches the built key, the button
    /// sprites are left unchanged.
    /// </summary>
    public UserActionElement.FrameSprites[] AlternateFrames;

    /// <summary>List of all powerbutton elements</summary>
    public static List<UserActionElement> AllElements = new List<UserActionElement>();
    /// <summary>If true, this element can be dragged to a new location</summary>
    public bool IsDraggable = false;
    /// <summary>If true, this action element will show a tooltip description when moused over</summary>
    public bool UseActionTooltip = false; // The default behaviour is to show the passive ability desc tooltip
    /// <summary>The minimum distance that must be dragged to be a valid pickup</summary>
    public static readonly float c_pickupDragDist = 40.0f;

    // Client specific properties we need so things look cool
    private bool loadComplete = false; // Used to prevent object equip from playing
    private bool isEquipObject = false; // This indicates if the action is used to equip an object on the player
    private bool objectEquipped = false; // This is used to determine if the object was already equipped
    private bool equipObjectSoundPlayed = true; // This tracks if the object equip sound played (if there should be one)

    /// <summary>
    /// Resolved by the GameObject's name in Start, so renaming an element in the scene silently
    /// drops its action. "Ability1" maps to hotbar index 0, and every instance gets its own set of
    /// action objects.
    /// </summary>
    public Dictionary<string, PlayerAction> NameMapping = new Dictionary<string, PlayerAction>()
    {
        { "Ability1", new HotbarItemAction(0) },
        { "Ability2", new HotbarItemAction(1) },
        { "Ability3", new HotbarItemAction(2) },
        { "Ability4", new HotbarItemAction(3) },
        { "Ability5", new HotbarItemAction(4) },
        { "Ability6", new HotbarItemAction(5) },
        { "Ability7", new HotbarItemAction(6) },
        { "Ability8", new HotbarItemAction(7) },
        { "Ability9", new HotbarItemAction(8) },
        { "Ability10", new HotbarItemAction(9) },
        { "TargetSelf", new TargetSelfAction() },
        { "TargetLast", new TargetLastAction() },
        { "CombatTarget", new TargetCurrentTargetAction() }
    };
    private UIDrawCall.OnRenderCallback curIconRenderCallback = null;

    private GameObject IconElement;
    private GameObject SlotElement;
    private UISprite iconSpriteElement;
    private UILabel iconTextElement;
    private UITexture iconObjectElement;
    private UILabel iconCountElement;
    private PlayerAction assignedAction = null;
    private GameObject disabledElement;
    private UILabel lastTargetLabel;
    private UILabel hotkeyLabel;
    private GameObject frameElement;
    private UISlider cooldownSlider;
    private UILabel slotTextElement;
    private UILabel slotTextElement2;
    private UISprite lockedElement;
    private GameObject activatedElement;

    // Cached mouse onclick events 
    private bool isMouseOver = false;
    /// <summary>
    /// Zero means no press is pending; Update and OnMouseUp both test this as a flag and reset it
    /// to 0.
    /// </summary>
    private float mouseClickTime = 0;
    private Vector3 mouseClickPos;

    // Track the last action id to see if it changed
    private string lastActionId;

    // Track which hotbar is active
    private static int activeHotbarIndex = 0;

    /// <summary>Returns the overall index of the active hotbar slot</summary>
    public static int ActiveHotbarSlot { get { return activeHotbarIndex < 0 ? -1 : activeHotbarIndex + 10 * HotbarItemAction.CurrentPage; } }

    /// <summary>Get any keyboard assigned keys</summary>
    public string KeyMappingStr { 
        get
        {
            // Returns the first mapping whose action equals the assigned one, or an empty string
            // when there is none, so callers can read Length without a null check.
            if (GameObjectSingleton<ApplicationController>.Instance != null && InputController.Instance != null)
            {
                foreach (InputController.KeyMapping mapping in InputController.Instance.KeyMappings)
                {
                    if (mapping.action.Equals(assignedAction))
                    {
                        return mapping.KeyString;
                    }
                }
            }
            return "";
        }
    }

    // The action that will be performed when we are clicked on
    public PlayerAction AssignedAction {
        get { 
            return assignedAction;
        }
        // Assigning refreshes the visuals straight away, while Start writes the backing field
        // directly and relies on its own Update call instead.
        set { 
            assignedAction = value;
            UpdateAppearance();
        }
    }

    // The server action assigned to this element
    public ServerUserAction AssignedServerAction {
        get {
            // A hotbar slot wraps a server action, so unwrap it; any other non-server action
            // yields null, and callers must check for that.
            return (assignedAction is HotbarItemAction) ? ((HotbarItemAction)assignedAction).ServerAction : assignedAction as ServerUserAction;
        }
    }

    // The hotbar action assigned to this element (or null if there isn't one)
    public HotbarItemAction AssignedHotbarAction {
        get {
            return assignedAction as HotbarItemAction;
        }
    }

    /// <summary>True if this slot has a hotbar assigned to it</summary>
    public bool IsHotbarAction { get { return AssignedHotbarAction != null; } }

    public bool HasAction
    {
        get { return assignedAction != null && assignedAction.IsValid; }
    }

    /// <summary>Sets the visibility of the this user action element</summary>
    public void SetVisible(bool isVisible)
    {
        // Only direct children are toggled; this object stays active, so Update keeps running
        // while hidden.
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(isVisible);
        }
    }

    /// <summary>To find elements by their name</summary>
    private void Start()
    {
        // Cleared so the first UpdateAppearance with an icon object marks the load as done without
        // playing the swap sound.
        loadComplete = false;
        AllElements.Add(this);
        var iconE = transform.Find("Icon");
        IconElement = iconE.gameObject;
        var frameE = iconE.Find("Frame");
        if (frameE == null)
        {
            frameE = transform.Find("Frame");
        }
        var activatedE = iconE.Find("Activated");
        if (activatedE != null)
        {
            activatedElement = activatedE.gameObject;
        } else
        {
            if (frameE != null)
            {
                activatedE = frameE.Find("Activated");
                if (activatedE != null)
                {
                    activatedElement = activatedE.gameObject;
                }
            }
        }
        
        // Cache the hotbar index (if this is a hotbar action
        string slot = "";
        // The slot label is one-based, so hotbar index 0 shows as "1". The action comes only from
        // the name mapping further down, so this holds only if AssignedAction was set before
        // Start.
        if (IsHotbarAction) {
            slot = (AssignedHotbarAction.HotbarIndex + 1).ToString();
        }

        // Find the slot element
        var slotElement = transform.Find("Slot");
        if (slotElement != null)
        {
            // Cache the root element
            SlotElement = slotElement.gameObject;
            var labelElem = slotElement.Find("SlotText");
            if (labelElem != null)
            {
                slotTextElement2 = labelElem.GetComponent<UILabel>();

                // Set the hotbar name now
                if (IsHotbarAction) {
                    slotTextElement2.text = slot;
                }
            }
        }

        var iSprite = iconE.Find("IconSprite");
        if (iSprite != null)
        {
            iconSpriteElement = iSprite.GetComponent<UISprite>();
        }

        var iObject = iconE.Find("IconObject");
        if (iObject != null)
        {
            iconObjectElement = iObject.GetComponent<UITexture>();
        }

        var iText = iconE.Find("IconText");
        if (iText != null)
        {
            iconTextElement = iText.GetComponent<UILabel>();
        }

        var iCount = iconE.Find("IconCount");
        if (iCount != null)
        {
            iconCountElement = iCount.GetComponent<UILabel>();
        }

        var hKey = iconE.Find("Hotkey");
        if (hKey != null)
        {
            hotkeyLabel = hKey.GetComponent<UILabel>();
        }

        var dsbld = iconE.Find("Disabled");
        if (dsbld != null)
        {
            disabledElement = dsbld.gameObject;
        }

        // See if we have a frame element.  Some elements have their frame under the icon...some do not
        if (frameE != null) {
            frameElement = frameE.gameObject;

            // Find the hotkey label in the frame...if it is found later, Awesome
            if (hotkeyLabel == null) {
                var hKeyElem = frameE.Find("Hotkey");
                if (hKeyElem != null)
                {
                    hotkeyLabel = hKeyElem.GetComponent<UILabel>();
                }
            }

            // Find the locked element
            var lockElem = frameE.Find("Lock");
            if (lockElem != null)
            {
                lockedElement = lockElem.GetComponent<UISprite>();
            }

            // If the cached slot is not valid, try again
            if (slotTextElement == null)
            {
                var labelElem = frameE.Find("SlotText");
                if (labelElem != null)
                {
                    slotTextElement = labelElem.GetComponent<UILabel>();
                    slotTextElement.text = slot;
                }
            }
        }

        var cSlider = iconE.Find("CooldownSlider");
        if (cSlider != null) {
            cooldownSlider = cSlider.GetComponent<UISlider>();
        }

        var lTarget = transform.Find("LastTargetName");
        if (lTarget != null)
        {
            lastTargetLabel = lTarget.GetComponent<UILabel>();
        }

        // A slot text under the icon takes precedence
        var iconSlotText = iconE.Find("SlotText");
        if (iconSlotText != null)
        {
            slotTextElement = iconSlotText.GetComponent<UILabel>();

            // Set the hotbar name now
            if (IsHotbarAction) {
                slotTextElement.text = slot;
            }
        }

        // Attempt to locate an action if one is not explicitly assigned
        if (NameMapping.ContainsKey(this.gameObject.name))
        {
            assignedAction = NameMapping[this.gameObject.name];
        }

        // Determine if this is an equip object action
        var serverAction = AssignedServerAction;
        if (serverAction != null && serverAction is ServerEquipSlotAction)
        {
            isEquipObject = true;
        }

        // Now update the UI
        Update();
    }

    /// <summary>When removed, clean up any resources</summary>
    void OnDestroy()
    {
        // Keeps the static list free of destroyed elements; it would otherwise outlive scene
        // changes.
        AllElements.Remove(this);
    }

    /// <summary>Called every cycle to update the element</summary>
    void Update()
    {
        if (HasAction)
        {
            // See if we are showing the frame
            ServerUserAction uAction = AssignedServerAction;

            // Trigger our activate element
            if (activatedElement != null)
            {
                if (uAction != null && uAction.Activated && activatedElement.gameObject.activeInHierarchy == false)
                {
                    activatedElement.gameObject.SetActive(true);
                }
                else if (uAction != null && !uAction.Activated && activatedElement.gameObject.activeInHierarchy)
                {
                    activatedElement.gameObject.SetActive(false);
                }
            }

            // If an action is assigned, make sure the primary element is active
            if (IconElement.activeInHierarchy == false)
            {
                IconElement.SetActive(true);
            }

            // Make sure our slot element is off when we're showing normally
            if (SlotElement != null && SlotElement.activeInHierarchy == true)
            {
                SlotElement.SetActive(false);
            }

            // See if any disabled element is cached.  Typically for abilities
            if (disabledElement != null)
            {
                // With a disabled overlay, that overlay marks the action unusable; without one, an
                // icon object is dimmed to 60% alpha instead.
                bool isEnabled = assignedAction.CanUse;
                if (!isEnabled && disabledElement.activeInHierarchy == false)
                {
                    disabledElement.SetActive(true);
                }
                else if (isEnabled && disabledElement.activeInHierarchy == true)
                {
                    disabledElement.SetActive(false);
                }
            }
            else if (iconObjectElement != null)
            {
                bool isEnabled = assignedAction.CanUse;
                iconObjectElement.alpha = (isEnabled) ? 1.0f : 0.6f;
            }

            // Update our icom count
            if (iconCountElement != null)
            {
                uint val = assignedAction.IconCount;
                if (val > 0)
                {
                    iconCountElement.text = val.ToString();
                }
                else
                {
                    iconCountElement.text = "";
                }
            }

            // Update our last target label which isn't a simple IconText
            if (lastTargetLabel != null)
            {
                if (InputController.Instance.LastTarget != null)
                {
                    lastTargetLabel.text = InputController.Instance.LastTarget.DisplayName;
                }
                else
                {
                    lastTargetLabel.text = "Last Target";
                }
            }

            // Update the cooldown slider
            if (cooldownSlider != null)
            {
                // Both values must be positive. This guards the division, so the fill stays
                // between 0 and 1: for example, 1500 ms left of 6000 gives 0.25.
                if (uAction != null && uAction.CooldownTotalMS > 0 && uAction.CooldownRemainingMS > 0)
                {
                    float cooldownPct = (float)uAction.CooldownRemainingMS / (float)uAction.CooldownTotalMS;
                    cooldownSlider.value = cooldownPct;
                }
                else
                {       // Hide the cooldown
                    cooldownSlider.value = 0f;
                }
            }

            // Update the appearance if the action id has changed
            if (uAction != null && uAction.ServerId != lastActionId)
            {
                UpdateAppearance();
                lastActionId = uAction.ServerId;
            } else if (uAction != null && uAction is ServerEquipSlotAction)
            {
                UpdateAppearance(); // We need to pick up the backpack items we're holding
            }

            // Always update our slot text
            UpdateSlotText(true);
        }
        else
        {
            if (IconElement.activeInHierarchy == true)
            {
                IconElement.SetActive(false);
            }

            // See if we should show the element normally
            if (SlotElement != null) {
                // Empty slots show in edit mode: while an action or object is on the cursor, or
                // while the settings panel is open.
                if (CursorActionPanel.Instance != null ||
                    ClientObjectManager.Instance.GetCarriedObject() != null ||
                    (GameObjectSingleton<ApplicationController>.Instance.GameUI.SettingsPanel != null &&
                    GameObjectSingleton<ApplicationController>.Instance.GameUI.SettingsPanel.gameObject.activeInHierarchy == true)) { // We're in edit mode
                    if (SlotElement.activeInHierarchy == false) {
                        SlotElement.SetActive(true);
                    }
                } else if (SlotElement.activeInHierarchy == true) {
                    SlotElement.SetActive(false);
                }

                // Always update our slot text
                UpdateSlotText(false);
            }
        }

        // See if we should do further updates because a mouse click has happened
        if (mouseClickTime != 0) {

            // See if we have dragged enough to be a pickup
            float dist = Vector3.Distance(Input.mousePosition, mouseClickPos);
            // Treated as a drag only after the pointer moves more than 40 pixels from the press
            // point; shorter moves stay clicks.
            if (dist > c_pickupDragDist) {

                // Pickup the item
                if (isMouseOver) {
                    // Starts a pickup only while the pointer is still over this element, but the
                    // pending press is cleared either way.
                    OnMouseHold();
                }

                // Reset so we don't re-enter here
                mouseClickTime = 0;
            }
        }
    }

    /// <summary>Updates the appearance of the UI element based on the action</summary>
    public void UpdateAppearance() {

        if (HasAction) {

            // See if we are showing the frame
            if (frameElement != null) {
                frameElement.SetActive(assignedAction.ShowFrame);
                
                if (AlternateFrames != null && AlternateFrames.Length > 0)
                {
                    string key = "Default";
                    var uAction = AssignedServerAction;
                    // Reads ActionType without a null check, so alternate frames assume a server
                    // action is assigned.
                    if (uAction.ActionType == "CombatAbility")
                    {
                        key = "Silver";
                    }
                    // Only a single-character key gets the hotkey frame variant, which matches how
                    // the hotkey label shows single keys.
                    if (KeyMappingStr != null && KeyMappingStr.Length == 1)
                    {
                        key = key + "Hotkey";
                    }

                    FrameSprites frameSprites = AlternateFrames.FirstOrDefault(item => item.Name == key);
                    if (frameSprites != null)
                    {
                        
                        UIImageButton button = IconElement.GetComponent<UIImageButton>();
                        button.normalSprite = frameSprites.Default;
                        button.hoverSprite = frameSprites.Hover;
                        button.pressedSprite = frameSprites.Click;

                        // An empty disabled entry keeps the button's existing disabled sprite.
                        if (frameSprites.Disabled != null && frameSprites.Disabled != "")
                        {
                            button.disabledSprite = frameSprites.Disabled;
                        }

                        button.UpdateImage();
                    }
                }
            }

            // See if we can find a sprite for the button
            if (iconSpriteElement != null) {

                string spriteName = assignedAction.IconSprite;

                // Get the two potential atlases for the sprite name
                var atlas1 = GameUI.GetAtlas("Icons");
                var atlas2 = GameUI.GetAtlas("Icons2");

                // If resource in sprite, set the atlas
                if (atlas1.GetListOfSprites().Contains(spriteName)) {
                    iconSpriteElement.atlas = atlas1;
                    iconSpriteElement.spriteName = spriteName;
                    iconSpriteElement.enabled = true;
                } else if (atlas2.GetListOfSprites().Contains(spriteName)) {
                    iconSpriteElement.atlas = atlas2;
                    iconSpriteElement.spriteName = spriteName;
                    iconSpriteElement.enabled = true;
                } else {
                    iconSpriteElement.enabled = false;
                }
            }

            if (iconTextElement != null) {
                // Set the text (if assigned)
                string val = assignedAction.IconText;
                if (val == null) {
                    val = "";
                }
                iconTextElement.text = val;
            }
            
            // Deterimine if the object is loaded
            if (iconObjectElement != null) {
                var uAction = AssignedServerAction;
                // lastActionId is updated by Update only after this call, so here it still holds
                // the previous id and shows whether the object is changing.
                if (loadComplete && lastActionId != uAction.ServerId) { // Means the object is changing
                    
                    // If this is equip object, just play our sound and skip
                    if (!isEquipObject || !equipObjectSoundPlayed) {
                        GameObjectSingleton<ApplicationController>.Instance.PlayOnButtonClick();
                    }

                    // Track that we've played the sound
                    if (isEquipObject) {
                        equipObjectSoundPlayed = true;
                    }

                } else if (!loadComplete) {
                    loadComplete = true;
                }

                // If our load is complete and our serverid is different, play a 'swap' sound
                uint icon = assignedAction.IconObject;
                if (icon != 0) {

                    // Get the texture
                    Texture2D iconTexture = GameUI.GetSpriteTextureForClientId(icon);
                    if (iconTexture != null) {

                        // Determine if we can track changes on equip objects
                        if (isEquipObject && !objectEquipped) {
                            objectEquipped = true;
                            equipObjectSoundPlayed = false;
                        }

                        // Show the icon and make sure we're showing it (we may have been hide by another element we're swaps from)
                        iconObjectElement.gameObject.SetActive(true);
                        iconObjectElement.mainTexture = iconTexture;

                        // Attempt to get a matching mask
                        Texture2D maskTexture = GameUI.GetSpriteTextureForClientId(icon,true);

                        // Get rid of the old callback if it exists
                        if (curIconRenderCallback != null) {
                            iconObjectElement.onRender -= curIconRenderCallback;
                        }

                        // Create a new callback to manipulate the render
                        curIconRenderCallback = (Material mat) => {
                            if (maskTexture != null) {
                                mat.SetTexture("_Mask", maskTexture);
                            }
                            mat.SetTexture("_MainTex", iconTexture);
                            // The hue is read when rendering, not captured here, so later changes
                            // to it show without rebuilding the callback.
                            mat.SetInt("_Hue", assignedAction.IconObjectHue);
                        };

                        // Add our new callback to the drawing
                        iconObjectElement.onRender += curIconRenderCallback;

                        // Resize to the appropriate dimensions
                        iconObjectElement.height = (int)(iconTexture.height * 0.4f);
                        iconObjectElement.width = (int)(iconTexture.width * 0.4f);

                        // See if this has a color
                        Color iconColor = assignedAction.IconObjectColor;
                        iconObjectElement.color = iconColor;

                    } else {
                        iconObjectElement.gameObject.SetActive(false);
                    }
                } else {
                    // Determine if we can track changes on equip objects
                    if (isEquipObject && objectEquipped) {
                        objectEquipped = false;
                        equipObjectSoundPlayed = false;
                    }

                    iconObjectElement.gameObject.SetActive(false);
                }
            }

            // Make sure we know our disabled element
            if (disabledElement == null) {
                var disE = transform.Find("Disabled");
                if (disE != null) {
                    disabledElement = disE.gameObject;
                }
            }

            // See if we have a lock element
            if (lockedElement != null) {
                ServerUserAction uAction = AssignedServerAction;

                // Trigger our activate element
                if (uAction.Locked && lockedElement.gameObject.activeInHierarchy == false) {
                    lockedElement.gameObject.SetActive(true);
                } else if (!uAction.Locked && lockedElement.gameObject.activeInHierarchy) {
                    lockedElement.gameObject.SetActive(false);
                }
            }

        } else {

            // Make sure our appearance is changed back
            if (iconSpriteElement != null) {
                // Restores the empty-slot graphic from the "Icons" atlas; enabled is set first
                // because the lookup failure above turns it off.
                iconSpriteElement.enabled = true; // Can end up disabled a lot of ways...
                if (iconSpriteElement != null && iconSpriteElement.spriteName != "SpellBackground") {
                    iconSpriteElement.atlas = GameUI.GetAtlas("Icons");
                    iconSpriteElement.spriteName = "SpellBackground"; // The empty container graphic
                }
            }
            
            if (iconTextElement != null) {
                iconTextElement.text = "";
            }

            if (iconCountElement != null) {
                iconCountElement.text = "";
            }

            if (iconObjectElement != null) {
                iconObjectElement.gameObject.SetActive(false);
            }
        }

        // Update our hotkey
        if (hotkeyLabel != null && hotkeyLabel.text != KeyMappingStr) {

            // If we have a key mapping, we are a single character, just set it
            if (KeyMappingStr.Length == 1) {
                hotkeyLabel.text = KeyMappingStr;
            } else if (KeyMappingStr.Length > 1) {

                // Someone assigned more than 1 key
                hotkeyLabel.text = "-";

            } else {    // No assigned key
                hotkeyLabel.text = "";
            }
        }
    }

    // on Mouse enter
    void OnMouseEnter()
    {
        // Play sound
        GameObjectSingleton<ApplicationController>.Instance.PlayOnButtonMouseOver();

        isMouseOver = true;

        // Cache the hotkey so we can unregister
        if (IsHotbarAction) {
            // Records the hovered hotbar index, which ActiveHotbarSlot reads when an object is
            // dropped.
            activeHotbarIndex = AssignedHotbarAction.HotbarIndex;
        }

        if (HasAction && assignedAction.TooltipString != null && assignedAction.TooltipString != "") {
            string description = assignedAction.TooltipString;
            string key = KeyMappingStr;
            if (!string.IsNullOrEmpty(key)) {
                // The hotkey is appended inside an NGUI colour tag, which [-] closes.
                description += "\n\n[FFFFFF]Hotkey: " + key + "[-]";
            }

            // If the tooltip is to show the abilty description, show it as a message, otherwise, show it as an item
            if (UseActionTooltip) {
                Tooltip.ShowText(description, "ActionTooltip", null);
            } else {

                // By default, if it is an item, we will show the item name
                ServerUserAction sAction = AssignedServerAction;
                // A server action supplies the title when there is one; a null title falls back to
                // a plain text tooltip.
                string tooltipTitle = (sAction != null) ? sAction.TooltipTitle : assignedAction.TooltipTitle;
                if (tooltipTitle != null)
                {
                    Tooltip.ShowItemText(tooltipTitle, description);
                }
                else
                {
                    Tooltip.ShowText(description, "");
                }
            }
        }
    }

    // On Mouse exit    
    void OnMouseExit()
    {

        // Unregister on hotbar
        if (assignedAction is HotbarItemAction) {
            // -1 marks that no hotbar slot is hovered.
            activeHotbarIndex = -1;
        }

        isMouseOver = false;

        Tooltip.ShowText("", "");
    }

    // On the mouse being pressed down
    void OnMouseDown()
    {
        // Play sound
        GameObjectSingleton<ApplicationController>.Instance.PlayOnButtonMouseOver();

        // Register the click so we can check it later
        mouseClickTime = Time.time;
        mouseClickPos = Input.mousePosition;
    }

    // On Mouse up        
    void OnMouseUp()
    {
        GameObjectSingleton<ApplicationController>.Instance.PlayOnButtonClick();

        // See if we are holding an item on the cursor
        var carriedObj = ClientObjectManager.Instance.GetCarriedObject();
        // An object carried on the cursor takes priority, and the release drops it into the
        // hovered slot instead of running the action. The slot number sent is one-based.
        if (assignedAction != null && assignedAction is HotbarItemAction && carriedObj != null) {

            // Just drop it on the slot
            GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("dropItemToHotbar " + (ActiveHotbarSlot + 1));

         } else if (mouseClickTime != 0 && HasAction) { // Otherwise, execute our action
            GameObjectSingleton<ApplicationController>.Instance.PlayOnButtonClick();
            
            assignedAction.Execute();
        }

        // Reset so we don't re-enter here
        mouseClickTime = 0;
    }

    // Deal with mouse holding
    void OnMouseHold() {

        // If this mouse action is draggable, deal with it
        if (IsDraggable) {

            // Default to dragging things from the player
            ulong targetId = 0;
            string windowId = "";
            ServerUserAction sAction = null;

            // For hotbar actions, just push a hotbar pickup command
            if (assignedAction is HotbarItemAction) {
                HotbarItemAction hAction = (HotbarItemAction)assignedAction;
                sAction = hAction.ServerAction;
                if (sAction == null) {
                    return;
                }
                targetId = GameObjectSingleton<ApplicationController>.Instance.Player.ObjectId;
                windowId = "hotbar";
                // Same one-based page*10+index slot numbering as ActiveHotbarSlot: index 4 on page
                // 1 gives "15".
                string slot = (HotbarItemAction.CurrentPage * 10 + hAction.HotbarIndex + 1).ToString();
                GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("pickupAction " + windowId + " " +
                    sAction.ActionType + " " + sAction.ServerId + " " + slot, targetId);
            } else if (assignedAction is ServerUserAction) {
                sAction = (ServerUserAction)assignedAction;
                
                if (sAction is ServerEquipSlotAction) {
                    DynamicObject obj = ((ServerEquipSlotAction)sAction).GetTargetObject();
                    if (obj != null) {
                        GameObjectSingleton<ApplicationController>.Instance.Player.DoPickup(obj);
                    }
                    // Returns before the cursor panel is built, because the equipped object is
                    // picked up directly instead.
                    return;
                }

                // Pick up from the containing window if there is one, otherwise from the player
                var window = transform.GetComponentInParent<DynamicWindow>();
                if (window != null) {
                    targetId = window.TargetId;
                    windowId = window.WindowId;
                }

                GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("pickupAction " + windowId + " " +
                    sAction.ActionType + " " + sAction.ServerId, targetId);
            }
          
            // Build the cursor panel and initialize it
            CursorActionPanel panel = (CursorActionPanel)FloatingPanelManager.Instance.AddPanel(FloatingPanelManager.Instance.CursorActionPrefab, "CarriedAction", null);
            panel.Initialize(sAction, targetId, windowId, this.gameObject.name);
        }
    }

    /// <summary>Shows/Hides the slot text for this element</summary>
    void UpdateSlotText(bool _hasAction) {

        // Look at the correct set of labels
        UILabel label = (_hasAction) ? slotTextElement : slotTextElement2;

        if (label != null) {

            // See if we are in Edit mode
            if (GameObjectSingleton<ApplicationController>.Instance.GameUI.SettingsPanel != null) {
                bool isEditMode = GameObjectSingleton<ApplicationController>.Instance.GameUI.SettingsPanel.gameObject.activeInHierarchy;
                bool isVisible = label.gameObject.activeInHierarchy;
                if (isEditMode && !isVisible) {
                    label.gameObject.SetActive(true);
                } else if (!isEditMode && isVisible) {
                    label.gameObject.SetActive(false);
                }
            }
        }
    }
}

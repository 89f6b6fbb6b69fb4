/*
 * Turns each frame's mouse and keyboard input into player movement, targeting, pickup and drop,
 * camera rotation and cursor changes. Update drives everything. It caches the player and refreshes
 * the cursor and camera distance. In fly-camera mode it handles only a few key actions and returns
 * early. Otherwise it finds the hovered panel and runs DoWorldInputUpdate, which picks the object
 * under the mouse and hands off to one of two mouse control schemes. Unless a text field has
 * focus, it then polls every KeyMapping between WASDController.StartFrame and ProcessMovement, so
 * direction keys pressed in one frame merge into a single move. Server target requests are stored
 * in CurTargetRequestType, and every answer or cancel goes through ClearTargetRequest, which also
 * refreshes the coloured quick-key markers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using CoreUtil.ShardShared;

public class InputController : MonoBehaviour 
{
    // The scheme that controls world interaction, selection, and movement
    [HideInInspector]
    public MouseControlScheme CurControlScheme;
    /// <summary>
    /// Assigned in Awake, so it is null until an instance has woken; if several instances wake, the
    /// last one to do so owns it.
    /// </summary>
    public static InputController Instance;

    // The amount of time passed before a mouse down is considered a hold instead of a click
    private float holdDelay = 0.15f;
    // The screen distance the mouse must be dragged before a drag starts
    public float dragDistance = 6f;
    // The maximum distance from which an item can be picked up
    public float objectInteractRange = 5f;

    /// <summary>
    /// Yaw in degrees last reported to the server. A value of exactly 0 is treated as "nothing sent
    /// yet", so a stored facing of 0 degrees is re-sent on every turn.
    /// </summary>
    private float lastSentFacing = 0.0f;
    /// <summary>
    /// Throttle for mouse-driven movement requests. RunToMouseLocation pushes the next allowed
    /// update 0.033 s ahead, WASD movement pushes it half that, and RunInDirectionOfMouse does
    /// nothing until Time.time is past the stored time.
    /// </summary>
    private static readonly float c_playerPathUpdateFreqSecs = 0.033f;

    public bool AutozoomEnabled = true;
    /// <summary>
    /// Degrees the player's yaw must drift from lastSentFacing before TurnToMouseLocation sends a
    /// new facing to the server.
    /// </summary>
    public float facingTolerance = 10.0f;

    //Normal mouse
    public ZoomCameraSpline ReleaseCameraPath;
    public ZoomCameraSpline DebugCameraPath;
    /// <summary>
    /// Length added along a camera axis for each direction key in one frame. Only the direction of
    /// the sum matters to the Set*Direction calls, so holding two keys gives a diagonal.
    /// </summary>
    public const float c_SingleMoveDistance = 2f;
    /// <summary>
    /// Unity mouse button indices. The code also uses raw 2 for the middle button and 3 for an
    /// extra button.
    /// </summary>
    public const int c_MousePrimaryButton = 0;
    public const int c_MouseSecondaryButton = 1;
    public bool SwitchHotbarEnabled = false;
    /// <summary>
    /// Click-to-move and hold-to-run happen only when this flag or the server's force flag is set,
    /// and ServerAllowPathFinding is also true.
    /// </summary>
    public bool PathfindingEnabled = false;
    public bool AutoattackEnabled = false;
    [HideInInspector]
    public Vector3 playerDestination = Vector3.zero;

    // The speed mod that was last applied through the server
    private float playerSpeedMod = 1.0f;

    public bool DebugCamera = false;
    private RtsCameraMouse rtsMouseComp;

    /// <summary>
    /// Mobiles sorted nearest first by UpdateNearbyMobiles. TargetNearby indexes into this array,
    /// so index 0 is the closest eligible mobile.
    /// </summary>
    private MobileInstance[] _nearbyMobiles;

    /// <summary>
    /// Filled lazily in Update. UpdateCursor returns without doing anything while this is still
    /// null.
    /// </summary>
    private LocalPlayer _player;

    /// <summary>
    /// Game time (Time.time) before which RunInDirectionOfMouse will not issue another direction;
    /// see c_playerPathUpdateFreqSecs.
    /// </summary>
    private float nextPlayerPathUpdate;

    // Finds the world object under the mouse
    public WorldObjectPicker ObjectPicker = new WorldObjectPicker();

    // The object we are hovering the mouse over this frame, or null
    private ClientObject mouseOverObject = null;
    
    // The open window we are mousing over, or null
    private FloatingPanel activePanel = null;

    #region Targetting

    /// <summary>
    /// Set only through SetCurrentTarget, which also highlights the object, tells the server and
    /// refreshes the target panel.
    /// </summary>
    [HideInInspector]
    public DynamicObject CurrentTarget { get { return currentTarget; } }
    // The last dynamic object we targetted
    private DynamicObject currentTarget = null;
    /// <summary>
    /// Changed only when a ServerDynObj target request is answered with a non-permanent object that
    /// is not the player.
    /// </summary>
    [HideInInspector]
    public DynamicObject LastTarget { get { return lastTarget; } }
    /// <summary>
    /// Backing field for LastTarget; compared against currentTarget so one mobile never gets both
    /// the red and the yellow marker.
    /// </summary>
    private DynamicObject lastTarget = null;

    // Target quick keys - used to quickly reference common mobile targets
    private Dictionary<QuickKeyTarget, MobileInstance> quickKeyTargets = new Dictionary<QuickKeyTarget, MobileInstance>();

    /// <summary>
    /// Slots for the coloured key hints drawn over mobiles. Only Self, Current and Last are ever
    /// filled in this file; the Nearby slots are only removed.
    /// </summary>
    private enum QuickKeyTarget
    {
        Self,
        Current,
        Last,
        Nearby1,
        Nearby2,
        Nearby3,
        Nearby4
    }

    #endregion

    // The WASDController handles movement input for mouse and keyboard users
    private WASDController wasdControl = new WASDController();
    /// <summary>
    /// Shared with movement key actions, which feed directions into it between StartFrame and
    /// ProcessMovement in Update.
    /// </summary>
    public WASDController WASDControl { get { return wasdControl; } }

    // The mouse position last frame
    private Vector3 lastMousePos = Vector3.zero;

    /// used to rotate camera 
    private CameraRotation cameraRotator;
    /// <summary>
    /// Looks the component up among children on first use and caches it. If none is found, the
    /// field stays null and the search runs again on the next access.
    /// </summary>
    public CameraRotation CameraRotator
    {
        get
        {
            if (cameraRotator == null)
            {
                cameraRotator = this.GetComponentInChildren<CameraRotation>();
            }
            return cameraRotator;
        }
    }

    public ClientObject MouseOverObject { get { return mouseOverObject; } set { mouseOverObject = value; } }
    public FloatingPanel ActivePanel { get { return activePanel; } }
    public float NextPlayerPathUpdate { get { return nextPlayerPathUpdate; } set { nextPlayerPathUpdate = value; } }
    /// <summary>
    /// Forwards to FloatingPanelManager. Both control schemes skip all primary-button handling
    /// while a panel is being dragged.
    /// </summary>
    public bool IsDraggingPanel { get { return FloatingPanelManager.Instance.IsDraggingPanel(); } }

    // The current distance from camera to the target obj
    private float cameraDistance;
    /// <summary>
    /// Refreshed every frame by UpdateCameraDistance. If neither the god-view camera nor a focus
    /// object is available, it keeps its previous value.
    /// </summary>
    public float CameraDistance { get { return cameraDistance; } }

    // Selects which path the camera should follow, depending on debug/release
    public ZoomCameraSpline CameraPath
    {
        // Receives the mouse-wheel input in DoWorldInputUpdate, so toggling DebugCamera switches
        // which spline the wheel zooms along.
        get
        {
            if (DebugCamera)
            {
                return DebugCameraPath;
            }
            else
            {
                return ReleaseCameraPath;
            }
        }
    }

    #region Key Mappings

    // Mappings available to all users
    [HideInInspector]
    public KeyMapping[] KeyMappings = new KeyMapping[]
    {
        new KeyMapping { defaultKeyCode = KeyCode.Space, action = new ToggleCombatModeAction(), id = "ToggleCombatModeAction" },
        new KeyMapping { defaultKeyCode = KeyCode.G, action = new TargetSelfAction(), id = "TargetSelfAction" },
        new KeyMapping { defaultKeyCode = KeyCode.T, action = new TargetLastAction(), id = "TargetLastAction" },
        new KeyMapping { defaultKeyCode = KeyCode.Y, action = new TargetCurrentTargetAction(), id = "TargetCurrentTargetAction" },
        new KeyMapping { defaultKeyCode = KeyCode.Tab, action = new CycleTargetAction(), id = "CycleTargetAction" },
        new KeyMapping { defaultKeyCode = KeyCode.Escape, action = new CancelAction(), id = "CancelAction" },
        new KeyMapping { defaultKeyCode = KeyCode.LeftShift, action = new ShowAllNamesAction(), id = "ShowAllNamesAction" },
        new KeyMapping { defaultKeyCode = KeyCode.LeftControl, action = new ShowObjectHandlesAction(ObjectHandleManager.HandleFlags.GameObjects), id = "ShowObjectHandlesActionObjects" },
        new KeyMapping { defaultKeyCode = KeyCode.LeftArrow, action = new CameraRotationAction(CameraRotationAction.RotDirection.Counterclockwise), id = "CameraRotationActionCCW"},
        new KeyMapping { defaultKeyCode = KeyCode.RightArrow, action = new CameraRotationAction(CameraRotationAction.RotDirection.Clockwise), id = "CameraRotationActionCW"},
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new PlayerMovementAction(WASDController.MoveFlags.Forward), id="Forward", ignoreModifiers = true},
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new PlayerMovementAction(WASDController.MoveFlags.Left), id="Left", ignoreModifiers = true},
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new PlayerMovementAction(WASDController.MoveFlags.Back), id="Back", ignoreModifiers = true},
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new PlayerMovementAction(WASDController.MoveFlags.Right), id="Right", ignoreModifiers = true},
        new KeyMapping { defaultKeyCode = KeyCode.Numlock, action = new ToggleAutorunAction(), id = "ToggleAutorunAction"},
        new KeyMapping { defaultKeyCode = KeyCode.Period, action = new ToggleWalkRunAction(), id = "ToggleWalkRunAction"},
        new KeyMapping { defaultKeyCode = KeyCode.B, action = new ToggleBackpackAction(), id = "ToggleBackpackAction" },
        new KeyMapping { defaultKeyCode = KeyCode.C, action = new ToggleCharacterWindowAction(), id = "ToggleCharacterWindowAction" },
        new KeyMapping { defaultKeyCode = KeyCode.K, action = new ToggleSkillWindowAction(), id = "ToggleSkillWindowAction" },
        new KeyMapping { defaultKeyCode = KeyCode.L, action = new ToggleAbilityWindowAction(), id = "ToggleAbilityWindowAction" },
        new KeyMapping { defaultKeyCode = KeyCode.O, action = new ToggleAchievementWindowAction(), id = "ToggleAchievementWindowAction" },
        new KeyMapping { defaultKeyCode = KeyCode.F, action = new ToggleFriendWindowAction(), id = "ToggleFriendWindowAction" },
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new ToggleGuildWindowAction(), id = "ToggleGuildWindowAction" },
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new ToggleAllegianceWindowAction(), id = "ToggleAllegianceWindowAction" },
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new ToggleChallengeWindowAction(), id = "ToggleChallengeWindowAction" },
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new ToggleUIAction(), id = "ToggleUIAction" },
        new KeyMapping { defaultKeyCode = KeyCode.Insert, action = new CycleOverheadNamesOptions(), id = "CycleOverheadNamesOptions" },
        new KeyMapping { defaultKeyCode = KeyCode.J, action = new ToggleHealthBars(), id = "ToggleHealthBars" },
        new KeyMapping { defaultKeyCode = KeyCode.H, action = new ToggleAllNamesAction(), id = "ToggleAllNamesAction"},
        new KeyMapping { defaultKeyCode = KeyCode.Z, action = new ResetCameraRotation(), id = "ResetCameraRotation"},
        new KeyMapping { defaultKeyCode = KeyCode.M, action = new ToggleMapWindowAction(), id = "ToggleMapWindowAction"},
        new KeyMapping { defaultKeyCode = KeyCode.F12, action = new ToggleFPSWindowAction(), id = "ToggleFPSWindowAction"},
        new KeyMapping { defaultKeyCode = KeyCode.Alpha1, action = new HotbarItemAction(0), id = "HotbarItemAction0"},
        new KeyMapping { defaultKeyCode = KeyCode.Alpha2, action = new HotbarItemAction(1), id = "HotbarItemAction1"},
        new KeyMapping { defaultKeyCode = KeyCode.Alpha3, action = new HotbarItemAction(2), id = "HotbarItemAction2"},
        new KeyMapping { defaultKeyCode = KeyCode.Alpha4, action = new HotbarItemAction(3), id = "HotbarItemAction3"},
        new KeyMapping { defaultKeyCode = KeyCode.Alpha5, action = new HotbarItemAction(4), id = "HotbarItemAction4"},
        new KeyMapping { defaultKeyCode = KeyCode.Alpha6, action = new HotbarItemAction(5), id = "HotbarItemAction5"},
        new KeyMapping { defaultKeyCode = KeyCode.Alpha7, action = new HotbarItemAction(6), id = "HotbarItemAction6"},
        new KeyMapping { defaultKeyCode = KeyCode.Alpha8, action = new HotbarItemAction(7), id = "HotbarItemAction7"},
        new KeyMapping { defaultKeyCode = KeyCode.Alpha9, action = new HotbarItemAction(8), id = "HotbarItemAction8"},
        new KeyMapping { defaultKeyCode = KeyCode.Alpha0, action = new HotbarItemAction(9), id = "HotbarItemAction9"},
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new HotbarItemAction(10), id = "HotbarItemAction10"},
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new HotbarItemAction(11), id = "HotbarItemAction11"},
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new HotbarItemAction(12), id = "HotbarItemAction12"},
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new HotbarItemAction(13), id = "HotbarItemAction13"},
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new HotbarItemAction(14), id = "HotbarItemAction14"},
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new HotbarItemAction(15), id = "HotbarItemAction15"},
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new HotbarItemAction(16), id = "HotbarItemAction16"},
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new HotbarItemAction(17), id = "HotbarItemAction17"},
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new HotbarItemAction(18), id = "HotbarItemAction18"},
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new HotbarItemAction(19), id = "HotbarItemAction19"},
        new KeyMapping { defaultKeyCode = KeyCode.F1, action = new HotbarItemAction(20), id = "HotbarItemAction20"},
        new KeyMapping { defaultKeyCode = KeyCode.F2, action = new HotbarItemAction(21), id = "HotbarItemAction21"},
        new KeyMapping { defaultKeyCode = KeyCode.F3, action = new HotbarItemAction(22), id = "HotbarItemAction22"},
        new KeyMapping { defaultKeyCode = KeyCode.F4, action = new HotbarItemAction(23), id = "HotbarItemAction23"},
        new KeyMapping { defaultKeyCode = KeyCode.F5, action = new HotbarItemAction(24), id = "HotbarItemAction24"},
        new KeyMapping { defaultKeyCode = KeyCode.F6, action = new HotbarItemAction(25), id = "HotbarItemAction25"},
        new KeyMapping { defaultKeyCode = KeyCode.F7, action = new HotbarItemAction(26), id = "HotbarItemAction26"},
        new KeyMapping { defaultKeyCode = KeyCode.F8, action = new HotbarItemAction(27), id = "HotbarItemAction27"},
        new KeyMapping { defaultKeyCode = KeyCode.Q, action = new HotbarItemAction(28), id = "HotbarItemAction28"},
        new KeyMapping { defaultKeyCode = KeyCode.E, action = new HotbarItemAction(29), id = "HotbarItemAction29"},
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new HotbarItemAction(30), id = "HotbarItemAction30"},
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new HotbarItemAction(31), id = "HotbarItemAction31"},
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new HotbarItemAction(32), id = "HotbarItemAction32"},
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new HotbarItemAction(33), id = "HotbarItemAction33"},
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new HotbarItemAction(34), id = "HotbarItemAction34"},
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new HotbarItemAction(35), id = "HotbarItemAction35"},
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new HotbarItemAction(36), id = "HotbarItemAction36"},
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new HotbarItemAction(37), id = "HotbarItemAction37"},
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new HotbarItemAction(38), id = "HotbarItemAction38"},
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new HotbarItemAction(39), id = "HotbarItemAction39"},
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new UseCustomAction(1), id = "CustomAction1" },
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new UseCustomAction(2), id = "CustomAction2"},
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new UseCustomAction(3), id = "CustomAction3"},
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new UseCustomAction(4), id = "CustomAction4"},
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new UseCustomAction(5), id = "CustomAction5"}
    };

    // Mappings for usage by gods/core/contribs while in god mode 
    [HideInInspector]
    public KeyMapping[] GodKeyMappings = new KeyMapping[]
    {
        new KeyMapping { defaultKeyCode = KeyCode.Backslash, action = new ToggleGodView(), id = "ToggleGodMode" },
        new KeyMapping { defaultKeyCode = KeyCode.RightBracket, action = new ToggleFlyCamera(), id = "ToggleFlyCamera" },
        new KeyMapping { defaultKeyCode = KeyCode.LeftBracket, action = new ToggleShowNoDraws(), id = "ToggleShowNoDraws" },
        new KeyMapping { defaultKeyCode = KeyCode.KeypadPlus, action = new ToggleFreezeTime(), id = "ToggleFreezeTime" },
        new KeyMapping { defaultKeyCode = KeyCode.Semicolon, action = new CycleCameraFocus(), id = "CycleCameraFocus" },
        new KeyMapping { defaultKeyCode = KeyCode.Quote, action = new ResetCameraFocus(), id = "ResetCameraFocus" },
        new KeyMapping { defaultKeyCode = KeyCode.Equals, action = new ToggleHidePlayer(), id = "ToggleHidePlayer" },
        new KeyMapping { defaultKeyCode = KeyCode.None, action = new ToggleSkyboxAction(), id = "ToggleSkybox" },
    };

    /// <summary>
    /// One bindable action. The effective key is resolved from the default and remapped codes; an
    /// optional modifier must also be held. The three Get* methods apply the same modifier rules
    /// before asking Unity about the key.
    /// </summary>
    public class KeyMapping
    {
        /// <summary>
        /// Short labels for KeyString. Any key not listed here is shown by its KeyCode enum name.
        /// </summary>
        public static Dictionary<KeyCode, string> KeyToStringMappings = new Dictionary<KeyCode, string>
        {
            { KeyCode.Alpha1, "1" },
            { KeyCode.Alpha2, "2" },
            { KeyCode.Alpha3, "3" },
            { KeyCode.Alpha4, "4" },
            { KeyCode.Alpha5, "5" },
            { KeyCode.Alpha6, "6" },
            { KeyCode.Alpha7, "7" },
            { KeyCode.Alpha8, "8" },
            { KeyCode.Alpha9, "9" },
            { KeyCode.Alpha0, "0" },
            { KeyCode.BackQuote, "`" },
            { KeyCode.Insert, "Ins" },
            { KeyCode.LeftControl, "LCTRL" },
            { KeyCode.RightControl, "RCTRL" },
            { KeyCode.LeftShift, "LSHIFT" },
            { KeyCode.RightShift, "RSHIFT" },
            { KeyCode.LeftAlt, "LALT" },
            { KeyCode.RightAlt, "RALT" }
        };

        /// <summary>
        /// Only the left-hand modifiers are checked. Callers use FirstOrDefault over this array, so
        /// Control wins over Shift, and Shift over Alt, when several are held. FirstOrDefault
        /// yields KeyCode.None when none are held.
        /// </summary>
        public static KeyCode[] ModifierCodes =
        {
            KeyCode.LeftControl,
            KeyCode.LeftShift,
            KeyCode.LeftAlt
        };

        public KeyCode defaultKeyCode;
        public KeyCode remappedKeyCode;
        public KeyCode defaultModifierKeyCode;
        public KeyCode remappedModifierKeyCode;
        /// <summary>
        /// Builds the label shown for the binding, for example modifier LeftControl with key Alpha1
        /// gives "LCTRL+1", and F5 with no modifier gives "F5".
        /// </summary>
        public string KeyString
        {
            get
            {
                string modifierPrefix = "";
                if (ModifierKeyCode != KeyCode.None)
                {
                    if (KeyToStringMappings.ContainsKey(ModifierKeyCode))
                    {
                        modifierPrefix = KeyToStringMappings[ModifierKeyCode] + "+";
                    }
                    else
                    {
                        modifierPrefix = ModifierKeyCode.ToString() + "+";
                    }
                }

                if(KeyToStringMappings.ContainsKey(KeyCode))
                {
                    return modifierPrefix + KeyToStringMappings[KeyCode];
                }
                else
                {
                    return modifierPrefix + KeyCode.ToString();
                }
            }
        }
        /// <summary>
        /// Once a saved or explicit remap has set OverrideDefaultKey, the remapped code is returned
        /// even when it is None, which leaves the action unbound. Without the override, a None
        /// remap falls back to the default key.
        /// </summary>
        public KeyCode KeyCode
        {
            get
            {
                if (OverrideDefaultKey)
                {
                    return remappedKeyCode;
                }

                if (remappedKeyCode != KeyCode.None)
                {
                    return remappedKeyCode;
                }

                return defaultKeyCode;
            }
        }
        /// <summary>
        /// There is no override flag here: a remapped modifier of None always falls back to the
        /// default modifier.
        /// </summary>
        public KeyCode ModifierKeyCode
        {
            get
            {
                if (remappedModifierKeyCode != KeyCode.None)
                {
                    return remappedModifierKeyCode;
                }
                return defaultModifierKeyCode;
            }
        }
        public PlayerAction action;
        public string id;
        /// <summary>
        /// Set when the server changes the key or display name; the flag itself is only ever set in
        /// this file.
        /// </summary>
        public bool ShouldRefreshInKeyList;
        private bool OverrideDefaultKey;
        /// <summary>
        /// Lets the mapping fire whatever modifier is held. The movement mappings use it so Shift
        /// or Control does not block walking.
        /// </summary>
        public bool ignoreModifiers;

        /// <summary>
        /// Restores a saved remap from PlayerPrefs keys "Mapping"+id and "MappingModifier"+id. The
        /// modifier is read only when a main key was saved. Enum.Parse throws if a stored string is
        /// not a KeyCode name. A saved "None" sets the override, which unbinds the key.
        /// </summary>
        public void Load()
        {
            if (PlayerPrefs.HasKey("Mapping" + id))
            {
                string code = PlayerPrefs.GetString("Mapping" + id);
                remappedKeyCode = (KeyCode)Enum.Parse(typeof(KeyCode), code);
                if (PlayerPrefs.HasKey("MappingModifier" + id))
                {
                    string modifierCode = PlayerPrefs.GetString("MappingModifier" + id);
                    remappedModifierKeyCode = (KeyCode)Enum.Parse(typeof(KeyCode), modifierCode);
                }

                // Set after a successful load even when the stored key is None, so the saved
                // choice beats the default.
                OverrideDefaultKey = true;
            }
        }

        /// <summary>
        /// Stores the new binding in memory and in PlayerPrefs at once. The override flag is only
        /// needed when there is a default key; for default-None mappings, any non-None remap
        /// already wins.
        /// </summary>
        public void Remap(KeyCode _newKeyCode, KeyCode _modifierCode=KeyCode.None)
        {
            if(defaultKeyCode != KeyCode.None)
            {
                OverrideDefaultKey = true;
            }

            PlayerPrefs.SetString("Mapping" + id, _newKeyCode.ToString());
            remappedKeyCode = _newKeyCode;

            // A None modifier removes any previously remapped modifier from memory and
            // PlayerPrefs. The default modifier then applies again through ModifierKeyCode.
            if (_modifierCode != KeyCode.None)
            {
                PlayerPrefs.SetString("MappingModifier" + id, _modifierCode.ToString());
                remappedModifierKeyCode = _modifierCode;
            }
            else
            {
                if (remappedModifierKeyCode != KeyCode.None)
                {
                    PlayerPrefs.DeleteKey("MappingModifier" + id);
                    remappedModifierKeyCode = KeyCode.None;
                }
            }
        }

        /// <summary>
        /// Removes both saved keys and the override, so KeyCode and ModifierKeyCode return the
        /// defaults again.
        /// </summary>
        public void Reset()
        {
            PlayerPrefs.DeleteKey("Mapping" + id);
            remappedKeyCode = KeyCode.None;
            PlayerPrefs.DeleteKey("MappingModifier" + id);
            remappedModifierKeyCode = KeyCode.None;

            OverrideDefaultKey = false;
        }

        /// <summary>
        /// Reports a release only when modifier state matches. If the mapping has a modifier, that
        /// modifier must be held. If it has none and does not ignore modifiers, any held modifier
        /// other than the key itself blocks it. For example, ShowAllNamesAction on LeftShift fires
        /// alone, but not while LeftControl is also held, because FirstOrDefault returns
        /// LeftControl first.
        /// </summary>
        public bool GetKeyUp()
        {
            if (ModifierKeyCode != KeyCode.None && !Input.GetKey(ModifierKeyCode))
            {
                return false;
            }

            if(!ignoreModifiers && ModifierKeyCode == KeyCode.None)
            {
                KeyCode pressedMod = ModifierCodes.FirstOrDefault(item => Input.GetKey(item));
                if (pressedMod != KeyCode.None && KeyCode != pressedMod)
                {
                    return false;
                }
            }

            return Input.GetKeyUp(KeyCode);
        }
        /// <summary>
        /// Same modifier rules as GetKeyUp, but reports the frame the key went down.
        /// </summary>
        public bool GetKeyDown()
        {
            if (ModifierKeyCode != KeyCode.None && !Input.GetKey(ModifierKeyCode))
            {
                return false;
            }

            if (!ignoreModifiers && ModifierKeyCode == KeyCode.None)
            {
                KeyCode pressedMod = ModifierCodes.FirstOrDefault(item => Input.GetKey(item));
                if (pressedMod != KeyCode.None && KeyCode != pressedMod)
                {
                    return false;
                }
            }

            return Input.GetKeyDown(KeyCode);
        }
        /// <summary>
        /// Same modifier rules as GetKeyUp, but reports every frame the key is held.
        /// </summary>
        public bool GetKeyHold()
        {
            if (ModifierKeyCode != KeyCode.None && !Input.GetKey(ModifierKeyCode))
            {
                return false;
            }

            if (!ignoreModifiers && ModifierKeyCode == KeyCode.None)
            {
                KeyCode pressedMod = ModifierCodes.FirstOrDefault(item => Input.GetKey(item));
                if (pressedMod != KeyCode.None && KeyCode != pressedMod)
                {
                    return false;
                }
            }

            return Input.GetKey(KeyCode);
        }
    }

    #endregion

    // The screen position of the mouse when it was last clicked
    private Vector3 lastPrimaryClickScreenPos;
    /// <summary>
    /// Used only by the classic scheme to check whether a right-button press moved more than 10
    /// pixels.
    /// </summary>
    private Vector3 lastSecondaryClickScreenPos;

    // The dynamic object the player clicked on most recently with the primary mouse button
    private ClientObject lastPrimaryClickObj = null;
    /// <summary>
    /// The object under the mouse when the secondary button went down; the classic scheme
    /// alt-clicks it on a quick, still release.
    /// </summary>
    private ClientObject lastSecondaryClickObj = null;

    // The last time the mouse was clicked, compared against Time.time to determine whether a click was a quick tap or a hold
    private float lastPrimaryClickTime;
    /// <summary>
    /// Compared with Time.time to tell a quick secondary click from a hold using holdDelay.
    /// </summary>
    private float lastSecondaryClickTime;

    // Presuming there is a correct controlscheme, whether movement input has been detected
    private bool isHolding;
    /// <summary>
    /// Set when a primary hold turned into a pickup or unit-frame drag. The release then neither
    /// clicks the object nor stops pathing.
    /// </summary>
    private bool holdIsDrag;

    // Whether we are running in the direction of the mouse this frame
    private bool isMouseRunning = false;

    private CoreUtil.ShardShared.MobileFrozenState lastFrozenState;

    // The mouse cursor that was applied last frame
    private CustomCursor curMouseCursor;

    #region Targeting Methods

    // The different kinds of target selection the server can ask the client for
    public enum TargetRequestType
    {
        /// <summary>
        /// The local values are None and Attack. CancelTargetRequest and HandleTargetResponse send
        /// nothing to the server for Attack; they only clear it.
        /// </summary>
        None,
        Attack,
        ServerLoc,
        ServerAnyObj,
        ServerDynObj
    }

    // What kind of targeting is currently active
    [HideInInspector]
    public TargetRequestType CurTargetRequestType 
    {
        get
        {
            return curTargetRequestType;
        }
        set
        {
            // The UI is told before the value is stored. Assigning the backing field directly
            // would skip that update.
            GameObjectSingleton<ApplicationController>.Instance.GameUI.UpdateTargetRequestType(value);
            curTargetRequestType = value;
        }
    }

    private TargetRequestType curTargetRequestType = TargetRequestType.None;

    // Whether an object is currently being cast, which is determined by the duration the server gave us to cast it
    private bool wasCasting;
    /// <summary>
    /// Start and end times in Time.time seconds; UpdateCursor uses them to pick the cast-progress
    /// cursor.
    /// </summary>
    private float castStartTimeSecs;
    private float castEndTimeSecs;

    /// <summary>
    /// The three server request types all get a negative reply through the dynamic-object response
    /// message with id 0. The request is cleared either way.
    /// </summary>
    public void CancelTargetRequest()
    {
        if (CurTargetRequestType == TargetRequestType.ServerAnyObj || CurTargetRequestType == TargetRequestType.ServerDynObj || CurTargetRequestType == TargetRequestType.ServerLoc)
        {
            GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendTargetDynObjRequestResponse(false, 0);
        }

        ClearTargetRequest();
    }

    /// <summary>
    /// Answers a pending server request with the given object. A null target or a non-server
    /// request type sends nothing. In all cases the request is cleared, which also destroys any
    /// placement preview and refreshes quick-key markers.
    /// </summary>
    public void HandleTargetResponse(ClientObject _newTarget)
    {
        if (_newTarget != null)
        {
            // Send a direct response to what the player clicked
            if (curTargetRequestType == TargetRequestType.ServerAnyObj)
            {
                // Permanent objects are identified by PermanentId, others by their dynamic
                // ObjectId; the IsPermanent flag tells the server which one it is.
                ulong targetId = _newTarget.IsPermanent ? (ulong)_newTarget.PermanentId : (ulong)_newTarget.DynamicInst.ObjectId;
                GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendTargetAnyObjRequestResponse(true, _newTarget.IsPermanent, targetId);
            }
            // Only dynamic objects can be lasttarget, so we ignore permanent objects
            else if (curTargetRequestType == TargetRequestType.ServerDynObj)
            {
                GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendTargetDynObjRequestResponse(true, _newTarget.DynamicInst.ObjectId);
                // The dynamic-object reply is sent before this check, so a permanent object or the
                // player is still reported but never becomes lastTarget.
                if (!_newTarget.IsPermanent && _newTarget != GameObjectSingleton<ApplicationController>.Instance.Player.ClientObjComp)
                {
                    lastTarget = _newTarget.DynamicInst;
                }
            }
            else if (curTargetRequestType == TargetRequestType.ServerLoc)
            {
                // Permanent objects report id 0 together with the object's own position as the
                // chosen location.
                var id = _newTarget == null || _newTarget.IsPermanent ? 0 : _newTarget.DynamicInst.ObjectId;
                GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendTargetLocRequestResponse(true, _newTarget.transform.position, id);
            }
        }

        ClearTargetRequest();
    }

    /// <summary>
    /// Sends the clicked ground point plus the clicked object's id, or 0 for no object or a
    /// permanent one, then clears the request.
    /// </summary>
    public void HandleTargetLocResponse(Vector3 _targetLoc, ClientObject _targetObj)
    {
        var id = _targetObj == null || _targetObj.IsPermanent ? 0 : _targetObj.DynamicInst.ObjectId;
        GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendTargetLocRequestResponse(true, _targetLoc, id);
        ClearTargetRequest();
    }

    #endregion

    /// <summary>
    /// Fills cursorLookup with every cursor UpdateCursor can ask for: plain and combat pointers,
    /// Target0 to Target4 for cast progress, interaction cursors, and Point* names for god-view
    /// screen edges. Hotspot is the pixel in the texture that acts as the click point.
    /// </summary>
    private void Start()
    {
        cursorLookup["PointerDefault"] = new CustomCursor() { CursorTexture = Resources.Load("Cursors/Cursor_Pointer_Default") as Texture2D, Hotspot = new Vector2(1, 1) };
        cursorLookup["PointerDefaultClick"] = new CustomCursor() { CursorTexture = Resources.Load("Cursors/Cursor_Pointer_Default_Click") as Texture2D, Hotspot = new Vector2(1, 1) };
        cursorLookup["PointerCombat"] = new CustomCursor() { CursorTexture = Resources.Load("Cursors/Cursor_Pointer_Combat") as Texture2D, Hotspot = new Vector2(1, 1) };
        cursorLookup["PointerCombatClick"] = new CustomCursor() { CursorTexture = Resources.Load("Cursors/Cursor_Pointer_Combat_Click") as Texture2D, Hotspot = new Vector2(1, 1) };
        cursorLookup["Target0"] = new CustomCursor() { CursorTexture = Resources.Load("Cursors/Cursor_Spell_0") as Texture2D, Hotspot = new Vector2(16, 16) };
        cursorLookup["Target1"] = new CustomCursor() { CursorTexture = Resources.Load("Cursors/Cursor_Spell_1") as Texture2D, Hotspot = new Vector2(16, 16) };
        cursorLookup["Target2"] = new CustomCursor() { CursorTexture = Resources.Load("Cursors/Cursor_Spell_2") as Texture2D, Hotspot = new Vector2(16, 16) };
        cursorLookup["Target3"] = new CustomCursor() { CursorTexture = Resources.Load("Cursors/Cursor_Spell_3") as Texture2D, Hotspot = new Vector2(16, 16) };
        cursorLookup["Target4"] = new CustomCursor() { CursorTexture = Resources.Load("Cursors/Cursor_Spell_4_Full") as Texture2D, Hotspot = new Vector2(16, 16) };
        cursorLookup["Attack"] = new CustomCursor() { CursorTexture = Resources.Load("Cursors/Cursor_Attack") as Texture2D, Hotspot = new Vector2(0, 0) };
        cursorLookup["Buy"] = new CustomCursor() { CursorTexture = Resources.Load("Cursors/Cursor_Buy") as Texture2D, Hotspot = new Vector2(0, 0) };
        cursorLookup["MobileInteract"] = new CustomCursor() { CursorTexture = Resources.Load("Cursors/Cursor_MobileInteract") as Texture2D, Hotspot = new Vector2(0, 0) };
        cursorLookup["PickUp"] = new CustomCursor() { CursorTexture = Resources.Load("Cursors/Cursor_PickUp") as Texture2D, Hotspot = new Vector2(0, 0) };
        cursorLookup["PointUp"] = new CustomCursor() { CursorTexture = Resources.Load("Cursors/PointUpCursor") as Texture2D, Hotspot = new Vector2(0, 0) };
        cursorLookup["PointDown"] = new CustomCursor() { CursorTexture = Resources.Load("Cursors/PointDownCursor") as Texture2D, Hotspot = new Vector2(0, 32) };
        cursorLookup["PointLeft"] = new CustomCursor() { CursorTexture = Resources.Load("Cursors/PointLeftCursor") as Texture2D, Hotspot = new Vector2(0, 16) };
        cursorLookup["PointRight"] = new CustomCursor() { CursorTexture = Resources.Load("Cursors/PointRightCursor") as Texture2D, Hotspot = new Vector2(32, 16) };

        // Applies the first cursor, though UpdateCursor returns without change until Update has
        // cached the player.
        UpdateCursor();
    }

    /// <summary>
    /// Runs before any Start, so other components can use Instance from their own Start.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        ObjectPicker = new WorldObjectPicker();
    }

    public class CustomCursor
    {
        public Texture2D CursorTexture;
        public Vector2 Hotspot;
    }

    /// <summary>
    /// Filled in Start. UpdateCursor indexes it directly, so every HoverCursor name used by objects
    /// must be one of the keys added there.
    /// </summary>
    private Dictionary<string, CustomCursor> cursorLookup = new Dictionary<string, CustomCursor>();

    /// <summary>
    /// Applies a server-sent key to the first mapping with this id, searching god mappings only for
    /// non-Mortal users. Enum.TryParse ignores case and yields None for an unknown name. The change
    /// is not written to PlayerPrefs, and a None result either unbinds the key or reverts it to the
    /// default, depending on OverrideDefaultKey.
    /// </summary>
    public void SetKeyMappingFromServer(string id, string key)
    {
        foreach (var mapping in AllKeyMappings)
        {
            if (mapping.id == id)
            {
                KeyCode code = KeyCode.None;
                Enum.TryParse(key, true, out code);
                mapping.remappedKeyCode = code;
                mapping.ShouldRefreshInKeyList = true;
                // Only the first mapping with a matching id is changed.
                break;
            }
        }
    }

    // Set the name of a custom key mapping. 
    public void SetKeyBindNameFromServer(string id, string name)
    {
        // Only mappings whose action is UseCustomAction can be renamed; other matching ids are
        // skipped and the search goes on.
        foreach (var mapping in AllKeyMappings)
        {
            if (mapping.id == id && mapping.action is UseCustomAction)
            {
                ((UseCustomAction)mapping.action).DisplayName = name;
                mapping.ShouldRefreshInKeyList = true;
                break;
            }
        }
    }

    /// <summary>
    /// Searches only the ordinary mappings, never GodKeyMappings, and returns null when no id
    /// matches.
    /// </summary>
    public KeyMapping GetKeyMappingById(string _id)
    {
        return KeyMappings.FirstOrDefault(item => item.id == _id);
    }

    [HideInInspector]
    public KeyMapping[] AllKeyMappings
    {
        // Users whose access level is "Mortal", or any call made before ApplicationController
        // exists, get only the ordinary mappings. Everyone else gets a newly built array with
        // ordinary mappings first and god mappings after, allocated on every access, including
        // each frame in Update.
        get
        {
            if(GameObjectSingleton<ApplicationController>.Instance == null || GameObjectSingleton<ApplicationController>.Instance.AccessLevel == "Mortal")
            {
                return KeyMappings;
            }
            else
            {
                return KeyMappings.Concat(GodKeyMappings).ToArray();
            }
        }
    }

    /// <summary>
    /// The god mappings are loaded only if the access level is already non-Mortal when this runs.
    /// </summary>
    public void LoadCustomKeymappings()
    {
        foreach(KeyMapping keyMapping in AllKeyMappings)
        {
            keyMapping.Load();
        }
    }

    /// <summary>
    /// Runs once per frame. It handles cursor and camera first, then fly-camera or god-view modes,
    /// then panels and world clicks, then key mappings and WASD movement. The order matters:
    /// StartFrame must come before the mapping loop and ProcessMovement after it.
    /// </summary>
    void Update()
    {
        // Cached once ApplicationController has a player; UpdateCursor depends on this field.
        if(_player == null)
        {
            _player = GameObjectSingleton<ApplicationController>.Instance.Player;
        }

        // Runs before activePanel is recomputed below, so the cursor reflects last frame's hovered
        // panel and mouse-over object.
        UpdateCursor();
        UpdateCameraDistance();

        // In fly-camera mode only five action types react, on key release through GetKeyUp. The
        // method returns before panel, world and movement handling, and also before lastMousePos
        // is stored.
        if (ToggleFlyCamera.IsOn)
        {
            foreach (var mapping in AllKeyMappings)
            {
                // Exact type comparison, so subclasses of these action types are not matched.
                if (mapping.action.GetType() == typeof(ToggleFlyCamera) || mapping.action.GetType() == typeof(ToggleUIAction) ||
                    mapping.action.GetType() == typeof(ToggleFreezeTime) || mapping.action.GetType() == typeof(ToggleSkyboxAction) || mapping.action.GetType() == typeof(HotbarItemAction))
                {
                    if (mapping.GetKeyUp())
                    {
                        mapping.action.Execute();
                    }
                }
            }

            ToggleFlyCamera.Update();
            return;
        }
        else if(ToggleGodView.IsOn)
        {
            // Unlike fly camera, god view lets the rest of the frame run, but movement processing
            // is skipped further down.
            ToggleGodView.Update();
        }

        // Shared with DoWorldInputUpdate, UpdateCarrySlot and next frame's UpdateCursor; null
        // means the mouse is over no floating panel.
        activePanel = FloatingPanelManager.Instance.GetMouseOverPanel(Input.mousePosition);

        FloatingPanelManager.Instance.SendPanelUpdates(activePanel);

        // World mouse input runs even while typing, because only key mappings are gated by the
        // focus checks below.
        DoWorldInputUpdate();

        // Only want to process other input if the player isn't typing into a chat window or a window text field
        if (!GameObjectSingleton<ApplicationController>.Instance.GameUI.ChatWindow.EnterChatHasFocus && !DynamicWindowTextField.TextFieldHasFocus
            && !(activePanel is HtmlWindow))
        {
            // While the in-game store takes input, all key handling is skipped and the method
            // returns before lastMousePos is updated.
            if (GameObjectSingleton<ApplicationController>.Instance.GameUI.InGameStorePanel.GetEnableInput() == true)
            {
                return;
            }

            // Begin tracking WASD button states to process direction later on 
            wasdControl.StartFrame();
            // Computed once per frame from ModifierCodes, so every mapping is judged against the
            // same held modifier.
            KeyCode pressedMod = KeyMapping.ModifierCodes.FirstOrDefault(item => Input.GetKey(item));
            foreach (var mapping in AllKeyMappings)
            {
                // Decides whether this mapping may react to the current modifier. For example,
                // Alpha1 for hotbar slot 0 with Shift held gives pressedMod LeftShift, which is
                // neither None nor Alpha1, so it is false. A mapping bound to Ctrl+1 is true while
                // Ctrl is held.
                bool modifierHasPriority = mapping.ignoreModifiers || (mapping.ModifierKeyCode == KeyCode.None && (pressedMod == KeyCode.None || pressedMod == mapping.KeyCode)) ||
                    (mapping.ModifierKeyCode != KeyCode.None && pressedMod == mapping.ModifierKeyCode);

                // Exactly one phase is reported per mapping per frame. The down frame does not
                // also call HoldKey because of the else-if chain, and Execute fires on release.
                if (Input.GetKeyDown(mapping.KeyCode))
                {
                    if (modifierHasPriority)
                    {
                        mapping.action.KeyDown();
                    }
                }
                else if(Input.GetKey(mapping.KeyCode))
                {
                    if (modifierHasPriority)
                    {
                        mapping.action.HoldKey();
                    }
                }
                else if (Input.GetKeyUp(mapping.KeyCode))
                {
                    if (modifierHasPriority)
                    {
                        mapping.action.Execute();
                    }
                }
            }

            // In god view the frame's directions are collected but never applied to the player.
            if (!ToggleGodView.IsOn)
            {
                // Process compiled WASD direction from above
                wasdControl.ProcessMovement();
            }
        }

        // Lets next frame's camera rotation read the horizontal mouse movement since this frame.
        lastMousePos = Input.mousePosition;
    }

    /// <summary>
    /// In god view the distance is from the RTS camera to its look-at point; otherwise it is from
    /// the main camera to the focused mobile.
    /// </summary>
    private void UpdateCameraDistance()
    {
        if (ToggleGodView.IsOn)
        {
            cameraDistance = Vector3.Distance(RtsCamera.Instance.transform.position, RtsCamera.Instance.LookAt);
        }
        else if (MobileInstance.CameraFocusObj != null && Camera.main != null)
        {
            cameraDistance = Vector3.Distance(Camera.main.transform.position, MobileInstance.CameraFocusObj.transform.position);
        }
    }

    // Makes the player face the direction of the mouse location    
    private void TurnToMouseLocation()
    {
        // Stops any current path first, so turning toward the mouse always cancels click-to-move.
        LocalPlayer player = GameObjectSingleton<ApplicationController>.Instance.Player;
        player.StopPathing(0.0f);

        RaycastHit mouseRayHit;
        if (UnityUtil.GetSurfaceHit(Camera.main.ScreenPointToRay(Input.mousePosition), out mouseRayHit, UnityUtil.SurfaceType.StaticAndDynamic) != UnityUtil.SurfaceHitType.None)
        {
            player.TurnTo(mouseRayHit.point);

            // Determine if we should notify server of change in facing
            float currentY = player.transform.rotation.eulerAngles.y;
            // Smallest angular difference with wrap-around. For example, currentY 350 and
            // lastSentFacing 10 give |340|, and 360 - 340 = 20; since 20 is over the default
            // tolerance of 10, the facing is sent.
            float yDiff = Math.Min((360.0f - Math.Abs(currentY - lastSentFacing)), Math.Abs(currentY - lastSentFacing));
            if (lastSentFacing == 0.0f || yDiff > facingTolerance)
            {
                GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendFacing(player.transform.position, currentY);
                lastSentFacing = currentY;
            }
        }
    }

    // Makes the player face the direction of the mouse location while holding Alt    
    private void CheckAltTurn()
    {
        // Called during a non-drag hold with nothing carried. It only turns the player while their
        // FrozenState is Running.
        if (GameObjectSingleton<ApplicationController>.Instance.Player.FrozenState == MobileFrozenState.Running)
        {
            TurnToMouseLocation();
        }
    }

    // Makes the player move in the direction of the mouse location
    private void RunInDirectionOfMouse()
    {
        // While FrozenState is Running the player may only turn, so the mouse direction sets
        // facing instead of movement.
        if (GameObjectSingleton<ApplicationController>.Instance.Player.FrozenState == MobileFrozenState.Running)
        {
            TurnToMouseLocation();
            return;
        }

        // Throttled by nextPlayerPathUpdate, which this method reads but does not advance.
        if (Time.time > nextPlayerPathUpdate)
        {
            // Direction from the screen centre to the mouse. Near the centre the player walks. On
            // a 1920x1080 screen, a mouse at (1160,540) gives magnitude 200, below 0.2*1080 = 216,
            // so the player walks; at (1260,540) the magnitude is 300, so the player runs.
            Vector3 dir = new Vector3(Input.mousePosition.x - Screen.width / 2, 0, Input.mousePosition.y - Screen.height / 2);
            bool walkMode = dir.magnitude < 0.2f * Screen.height;

            var rot = CameraRotator.transform.rotation.eulerAngles.y;
            // Rotated by the camera rig's yaw so "up on screen" means "away from the camera";
            // normalising leaves only the direction.
            var actualDir = Quaternion.Euler(0, rot, 0) * dir.normalized;

            if (walkMode)
            {
                GameObjectSingleton<ApplicationController>.Instance.Player.SetWalkDirectionForMouse(actualDir);
            }
            else
            {
                GameObjectSingleton<ApplicationController>.Instance.Player.SetRunDirectionForMouse(actualDir);
            }
        }
    }

    /// <summary>
    /// Paths to the ground point under the mouse and keeps the player's current walk or run state.
    /// The throttle time is advanced even if the raycast hit nothing.
    /// </summary>
    private void RunToMouseLocation(bool _playSurfaceClick)
    {
        var player = GameObjectSingleton<ApplicationController>.Instance.Player;
        if (player.FrozenState == MobileFrozenState.Running)
        {
            TurnToMouseLocation();
            return;
        }

        // Player is clicking on the ground, so send move request if we aren't clicking on UI
        RaycastHit mouseRayHit;
        if (UnityUtil.GetSurfaceHit(Camera.main.ScreenPointToRay(Input.mousePosition), out mouseRayHit, UnityUtil.SurfaceType.StaticAndDynamic) != UnityUtil.SurfaceHitType.None)
        {
            bool isWalking = GameObjectSingleton<ApplicationController>.Instance.Player.IsWalking;
            player.SetPathLocation(mouseRayHit.point, isWalking);

            if (_playSurfaceClick && !ToggleFlyCamera.IsOn)
            {
                PlaySurfaceClickEffect(mouseRayHit.point);
            }
        }

        nextPlayerPathUpdate = Time.time + c_playerPathUpdateFreqSecs;
    }

    /// <summary>
    /// Spawns the "MouseRing" effect at the point; RunToMouseLocation skips it while the fly camera
    /// is on.
    /// </summary>
    public void PlaySurfaceClickEffect(Vector3 _location)
    {
        ClientObjectManager.Instance.PlayEffectAtLocation("MouseRing", _location, 0.0f);
    }

    #region Casting

    /// <summary>
    /// The getter has a side effect: once Time.time passes castEndTimeSecs it clears wasCasting.
    /// For example, StartCasting(2) at t = 10 reports true until t is above 12.
    /// </summary>
    public bool IsCastingSpell
    {
        get
        {
            // Done casting
            if (!wasCasting || Time.time > castEndTimeSecs)
            {
                wasCasting = false;
                return false;
            }
            else
            {
                return true;
            }
        }
    }

    /// <summary>
    /// Records the cast window in game time; UpdateCursor maps progress through it onto the Target0
    /// to Target4 cursors.
    /// </summary>
    public void StartCasting(float castTime)
    {
        wasCasting = true;
        castStartTimeSecs = Time.time;
        castEndTimeSecs = Time.time + castTime;
    }

    public void StopCasting()
    {
        wasCasting = false;
    }

    #endregion

    // Debug method - cycle a 'spectator' camera focus similar to EQ2's
    public void CycleCameraFocus()
    {
        // Mortal users cannot cycle the camera focus.
        if (GameObjectSingleton<ApplicationController>.Instance.AccessLevel == "Mortal")
        {
            return;
        }

        // MobileInstance.CameraFocusObj must be set before this runs, since GetComponent is called
        // on it.
        MobileInstance curFocus = MobileInstance.CameraFocusObj.GetComponent<MobileInstance>();
        var allMobiles = ClientObjectManager.Instance.AllMobiles;
        if (allMobiles.Any())
        {
            // Living mobiles sorted by game-object name from the seventh character on.
            // Substring(6) needs every name to have at least 6 characters.
            var mobileList = allMobiles.Where((MobileInstance obj) => !obj.IsDead).OrderBy(item => item.gameObject.name.Substring(6)).ToList();
            int nextIndex = 0;

            // If the current focus is not in the list, for example because it is dead, cycling
            // restarts at index 0. Otherwise it wraps: with 3 mobiles and focus at index 2,
            // (2+1)%3 = 0.
            if (mobileList.Contains(curFocus))
            {
                nextIndex = mobileList.IndexOf(curFocus);
                nextIndex = (nextIndex + 1) % mobileList.Count;
            }

            MobileInstance.CameraFocusObj = mobileList[nextIndex].GetComponent<DynamicObject>();
        }
    }

    // Creates a preview object that will follow the mouse around until a placement is either confirmed or cancelled
    public void CreatePlacementPreview(uint _previewId, string _previewCustomAssetBundle, Vector3 _rotation, Vector3 _scale)
    {
        // Only one preview exists at a time. The old one is destroyed before the new one is
        // created, and ClearTargetRequest destroys the current one.
        if (placementPreviewObj != null)
        {
            Destroy(placementPreviewObj.gameObject);
        }

        GameObject placementGo = new GameObject();
        placementPreviewObj = placementGo.AddComponent<PlacementPreview>();
        placementPreviewObj.ClientId = (int)_previewId;
        placementPreviewObj.CustomAssetBundle = _previewCustomAssetBundle;
        placementPreviewObj.rotation = _rotation;
        placementPreviewObj.scale = _scale;
    }

    // Whether or not the player has nearby mobiles
    public bool HasNearbyMobs()
    {
        // False both before the nearby list is first built and when it is empty.
        return _nearbyMobiles != null && _nearbyMobiles.Length > 0;
    }

    // Clears the quickkey target from the mobile it belongs to
    private void ClearTargetQuickKeys()
    {
        // Only removes dictionary entries; the Nearby markers on the mobiles themselves are not
        // cleared here.
        quickKeyTargets.Remove(QuickKeyTarget.Nearby1);
        quickKeyTargets.Remove(QuickKeyTarget.Nearby2);
        quickKeyTargets.Remove(QuickKeyTarget.Nearby3);
        quickKeyTargets.Remove(QuickKeyTarget.Nearby4);
    }

    // Updates the target quick keys so that the player gets accurate visual cues
    public void UpdateTargetQuickKeys()
    {
        // Markers are shown only while the server asks for a dynamic-object target. Last is
        // handled before Current, so Current can be suppressed when it is the same mobile as Last.
        // Each marker is drawn only if its target key is bound.
        bool isTargettable = curTargetRequestType == TargetRequestType.ServerDynObj;

        ClearTargetQuickKeys();

        // Last Target - Yellow
        if (quickKeyTargets.ContainsKey(QuickKeyTarget.Last))
        {
            // The old Last marker is dropped when targeting has ended, there is no last target, or
            // the last target has changed.
            if (!isTargettable || lastTarget == null ||
                quickKeyTargets[QuickKeyTarget.Last] != lastTarget)
            {
                MobileInstance oldTarget = quickKeyTargets[QuickKeyTarget.Last];
                if (oldTarget != null)
                {
                    oldTarget.ClearQuickKey();
                }
                quickKeyTargets.Remove(QuickKeyTarget.Last);
            }
        }

        // Looked up in the ordinary mappings; if the key is unbound (None), no yellow marker is
        // drawn.
        KeyMapping lastTargetMapping = KeyMappings.FirstOrDefault(item => item.id == "TargetLastAction");

        // Only a mobile other than the player gets the Last marker, and only if the slot is free
        // after the removal above.
        if (isTargettable && lastTarget != null && lastTarget is MobileInstance &&
            lastTarget != GameObjectSingleton<ApplicationController>.Instance.Player && !quickKeyTargets.ContainsKey(QuickKeyTarget.Last) && lastTargetMapping != null && lastTargetMapping.KeyCode != KeyCode.None)
        {
            quickKeyTargets[QuickKeyTarget.Last] = (MobileInstance)lastTarget;
            ((MobileInstance)lastTarget).SetQuickKey(lastTargetMapping, Color.yellow);
        }

        // Current Target - Red
        if (quickKeyTargets.ContainsKey(QuickKeyTarget.Current))
        {
            // Also drops the red marker when current and last targets are now the same mobile,
            // leaving only the yellow one.
            if (!isTargettable || currentTarget == null ||
                quickKeyTargets[QuickKeyTarget.Current] != currentTarget || lastTarget == currentTarget)
            {
                MobileInstance oldTarget = quickKeyTargets[QuickKeyTarget.Current];
                if (oldTarget != null)
                {
                    oldTarget.ClearQuickKey();
                }
                quickKeyTargets.Remove(QuickKeyTarget.Current);
            }
        }

        KeyMapping currentTargetMapping = KeyMappings.FirstOrDefault(item => item.id == "TargetCurrentTargetAction");

        // Skipped when the current target equals the last target, so a mobile never shows two
        // markers.
        if (isTargettable && currentTarget != null && currentTarget is MobileInstance &&
            currentTarget != lastTarget && !quickKeyTargets.ContainsKey(QuickKeyTarget.Current) && currentTargetMapping != null && currentTargetMapping.KeyCode != KeyCode.None)
        {
            quickKeyTargets[QuickKeyTarget.Current] = (MobileInstance)currentTarget;
            ((MobileInstance)currentTarget).SetQuickKey(currentTargetMapping, Color.red);
        }

        // Self - Green
        if (quickKeyTargets.ContainsKey(QuickKeyTarget.Self) && !isTargettable)
        {
            MobileInstance oldTarget = quickKeyTargets[QuickKeyTarget.Self];
            if (oldTarget != null)
            {
                oldTarget.ClearQuickKey();
            }
            quickKeyTargets.Remove(QuickKeyTarget.Self);
        }

        KeyMapping selfMapping = KeyMappings.FirstOrDefault(item => item.id == "TargetSelfAction");

        // Placed on the local player whenever a dynamic-object request is active and the
        // self-target key is bound.
        if (isTargettable && !quickKeyTargets.ContainsKey(QuickKeyTarget.Self) && selfMapping != null && selfMapping.KeyCode != KeyCode.None)
        {
            quickKeyTargets[QuickKeyTarget.Self] = (MobileInstance)GameObjectSingleton<ApplicationController>.Instance.Player;
            GameObjectSingleton<ApplicationController>.Instance.Player.SetQuickKey(selfMapping, Color.green);
        }
    }

    /// <summary>
    /// Rebuilds the nearby list. It excludes the player, dead mobiles, the current and last
    /// targets, and mobiles off screen, then sorts the rest by distance to the player.
    /// </summary>
    void UpdateNearbyMobiles()
    {
        LocalPlayer me = GameObjectSingleton<ApplicationController>.Instance != null ? GameObjectSingleton<ApplicationController>.Instance.Player : null;

        var nearby = ClientObjectManager.Instance.AllMobiles.Where((MobileInstance item) => item != me && !item.IsDead && item != currentTarget && item != lastTarget && !item.IsOffScreen()).OrderBy((MobileInstance item) => Vector3.Distance(item.transform.position, me.transform.position));
        _nearbyMobiles = nearby.ToArray();
    }

    // Gets the nearby mobiles
    MobileInstance[] GetNearbyMobiles()
    {
        return _nearbyMobiles;
    }

    // Handles when the player directly targets himself
    public void TargetSelf()
    {
        // During a server request the player's own object answers it. Outside a request the player
        // is handed to SetCurrentTarget, whose own rules decide the result.
        if (CurTargetRequestType == TargetRequestType.ServerAnyObj || CurTargetRequestType == TargetRequestType.ServerDynObj || CurTargetRequestType == TargetRequestType.ServerLoc)
        {
            HandleTargetResponse(GameObjectSingleton<ApplicationController>.Instance.Player.ClientObjComp);
        }
        else
        {
            SetCurrentTarget(GameObjectSingleton<ApplicationController>.Instance.Player);
        }
    }

    /// <summary>
    /// During a server request LastTarget must be non-null, because its ClientObjComp is read
    /// directly.
    /// </summary>
    public void TargetLast()
    {
        // Server has requested a specific target
        if (CurTargetRequestType == TargetRequestType.ServerAnyObj || CurTargetRequestType == TargetRequestType.ServerDynObj || CurTargetRequestType == TargetRequestType.ServerLoc)
        {
            HandleTargetResponse(LastTarget.ClientObjComp);
        }
        else
        {
            // Outside a request, only a mobile last target becomes the current target.
            if (LastTarget is MobileInstance)
            {
                SetCurrentTarget(LastTarget);
            }
        }
    }

    /// <summary>
    /// Index 0 is the closest eligible mobile. Out-of-range or missing entries are ignored. Valid
    /// ones go through HandleTargetResponse, so with no pending request the call only clears the
    /// request state.
    /// </summary>
    public void TargetNearby(int nearby)
    {
        var nearbyList = GetNearbyMobiles();
        if (nearbyList != null && nearby >= 0 && nearby < nearbyList.Length && nearbyList[nearby] != null)
        {
            HandleTargetResponse(nearbyList[nearby].ClientObjComp);
        }
    }

    /// <summary>
    /// Requires CurrentTarget to be non-null.
    /// </summary>
    public void TargetCurrentTarget()
    {
        HandleTargetResponse(CurrentTarget.ClientObjComp);
    }

    /// <summary>
    /// Does nothing when the target is unchanged, and refuses the local player. Otherwise it
    /// unhighlights the old target, highlights the new one, and tells the server with "targetObject
    /// &lt;id&gt;" or a bare "targetObject" for no target. It then shows or hides the target panel
    /// and refreshes quick-key markers.
    /// </summary>
    public void SetCurrentTarget(DynamicObject _newTarget)
    {
        if (currentTarget != _newTarget)
        {
            if (_newTarget == GameObjectSingleton<ApplicationController>.Instance.Player) return;

            if (currentTarget != null)
            {
                currentTarget.SetTargetted(false);
            }

            ulong newTargetId = 0;
            if (_newTarget != null)
            {
                newTargetId = _newTarget.ObjectId;
                _newTarget.SetTargetted(true);
                GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("targetObject " + newTargetId, 0);
            }
            else
            {
                GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("targetObject", 0);
            }

            currentTarget = _newTarget;
            if (_newTarget is MobileInstance)
            {
                GameObjectSingleton<ApplicationController>.Instance.GameUI.TargetPanel.Initialize((MobileInstance)_newTarget);
            }
            else
            {
                GameObjectSingleton<ApplicationController>.Instance.GameUI.TargetPanel.Hide();
            }
            UpdateTargetQuickKeys();
        }
    }

    // Answers a pending target request with the clicked location or object, returns whether the click was used for it
    private bool ProcessTargetRequest()
    {
        // A location request always consumes the click and reports the surface point under the
        // mouse, together with any clicked object.
        if (curTargetRequestType == TargetRequestType.ServerLoc)
        {
            RaycastHit mouseRayHit;
            UnityUtil.GetSurfaceHit(Camera.main.ScreenPointToRay(Input.mousePosition), out mouseRayHit, UnityUtil.SurfaceType.All);
            HandleTargetLocResponse(mouseRayHit.point, lastPrimaryClickObj);
            return true;
        }

        // Other request types need a clicked object. A dynamic-object request rejects permanent
        // objects, so that click falls through to dropping or normal clicking.
        if (curTargetRequestType != TargetRequestType.None && lastPrimaryClickObj != null)
        {
            if (curTargetRequestType != TargetRequestType.ServerDynObj || !lastPrimaryClickObj.IsPermanent)
            {
                HandleTargetResponse(lastPrimaryClickObj);
                return true;
            }
        }

        return false;
    }

    // Asks the server to drop the carried object onto the object under the mouse or onto the ground, returns whether an object was carried
    private bool TryDropObject()
    {
        // Always returns true while something is carried. The drop goes onto an interactable
        // dynamic object under the mouse, otherwise onto the surface point under the mouse.
        DynamicObject carriedObject = ClientObjectManager.Instance.GetCarriedObject();
        if (carriedObject != null)
        {
            if (mouseOverObject && !mouseOverObject.InteractionDisabled && !mouseOverObject.IsPermanent)
            {
                GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendRequestDrop(carriedObject.ObjectId, null, mouseOverObject.DynamicInst.ObjectId, false);
            }
            else
            {
                RaycastHit mouseRayHit;
                UnityUtil.GetSurfaceHit(Camera.main.ScreenPointToRay(Input.mousePosition), out mouseRayHit, UnityUtil.SurfaceType.All);
                GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendRequestDrop(carriedObject.ObjectId, mouseRayHit.point, 0, false);
            }

            return true;
        }

        return false;
    }

    // Do WASD-style mouse control (also doubles as the default for some old issues with the control registration system
    private void DoDefaultControlScheme(DynamicObject carryObject)
    {
        // Primary-button handling moves through three states: press, held, and release. A hold of
        // at least holdDelay runs toward the mouse, a drag picks up or opens a unit frame, and a
        // short click targets, drops or activates. The secondary button rotates the camera or
        // alt-clicks, and the middle button targets.
        if (!IsDraggingPanel)
        {
            // Primary (left) mouse button starting hold - manage timer for dropdown actions
            if (Input.GetMouseButtonDown(c_MousePrimaryButton))
            {
                lastPrimaryClickTime = Time.time;
                lastPrimaryClickScreenPos = Input.mousePosition;
                // Captured at press time so the later hold and release logic acts on the object
                // pressed, even if the mouse has moved off it.
                lastPrimaryClickObj = mouseOverObject;

                // Click-to-move happens only when the server allows it, it is enabled locally or
                // forced, no target request is pending, and nothing is carried.
                if (GameObjectSingleton<ApplicationController>.Instance.Player.ServerAllowPathFinding && (PathfindingEnabled || GameObjectSingleton<ApplicationController>.Instance.Player.ServerForceEnablePathfinding) && CurTargetRequestType == TargetRequestType.None && carryObject == null)
                {
                    // Pressing an interactable dynamic object other than the player paths to it
                    // only when it is out of range; in range, nothing happens until release.
                    if (mouseOverObject != null && !mouseOverObject.InteractionDisabled && !mouseOverObject.IsPermanent && mouseOverObject != GameObjectSingleton<ApplicationController>.Instance.Player)
                    {
                        // Pathing to interact with an object
                        if (!GameObjectSingleton<ApplicationController>.Instance.Player.IsInInteractRange(mouseOverObject))
                        {
                            // A living mobile that is not already the target becomes the current
                            // target before pathing to it.
                            if (mouseOverObject != null && !mouseOverObject.IsPermanent && mouseOverObject != Instance.CurrentTarget && mouseOverObject.DynamicInst is MobileInstance && !((MobileInstance)mouseOverObject.DynamicInst).IsDead)
                            {
                                SetCurrentTarget(mouseOverObject.DynamicInst);
                            }

                            // Non-mobiles are always pathed to; mobiles only if the server allows
                            // pathing toward mobile targets.
                            if ((MouseOverObject.DynamicInst as MobileInstance) == null || GameObjectSingleton<ApplicationController>.Instance.Player.ServerAllowPathFindToMobileTarget)
                            {
                                GameObjectSingleton<ApplicationController>.Instance.Player.SetPathObject(mouseOverObject);
                            }
                        }
                    }
                    // Pathing because there was an open spot of ground that we clicked on
                    else
                    {
                        // Pressing empty ground paths to that point without the click-ring effect.
                        RunToMouseLocation(false);
                    }
                }
            }
            // Primary mouse button is still down, check if the hold delay has ended (check whether near enough to click to consider a drag)
            else if (!isHolding && Input.GetMouseButton(c_MousePrimaryButton))
            {
                if (carryObject == null)
                {
                    // Turns true once the button has been held for holdDelay. This branch is
                    // guarded by !isHolding, so the drag and pickup checks below run only until
                    // the first frame the hold registers. For example, with a press at 5.00, the
                    // 5.10 frame checks for a drag and the 5.16 frame checks for a pickup.
                    isHolding = Time.time >= (lastPrimaryClickTime + holdDelay);

                    // Hold action can only be done if nothing is carried, if it's in the world, is moveable, and if the object isn't the player
                    if (lastPrimaryClickObj != null && !lastPrimaryClickObj.IsPermanent && lastPrimaryClickObj.DynamicInst != GameObjectSingleton<ApplicationController>.Instance.Player && ClientObjectManager.Instance.GetCarriedObject() == null)
                    {
                        float dragDelta = Vector3.Distance(lastPrimaryClickScreenPos, Input.mousePosition);
                        // Dragging a destructible object more than dragDistance pixels opens a
                        // floating unit frame for it, when the server allows it.
                        if (GameObjectSingleton<ApplicationController>.Instance.Player.ServerAllowMobileBarDrags && dragDelta > dragDistance && lastPrimaryClickObj.DynamicInst is DestructibleInstance)
                        {
                            ulong id = lastPrimaryClickObj.DynamicInst.ObjectId;

                            UnitFramePanel newPanel = (UnitFramePanel)FloatingPanelManager.Instance.AddPanel(FloatingPanelManager.Instance.UnitFramePrefab, "UnitFrame" + id);
                            newPanel.Initialize(id, true);
                            holdIsDrag = true;
                        }
                        // Either we've dragged far enough, or we've held the mouse button down the required time and the object isn't anchored
                        else if ((dragDelta > dragDistance || isHolding) && lastPrimaryClickObj.DynamicInst.Weight != -1)
                        {
                            // Pickup range uses objectInteractRange. Objects whose Weight is -1
                            // never reach this branch.
                            if (!GameObjectSingleton<ApplicationController>.Instance.Player.IsInInteractRange(lastPrimaryClickObj.transform, objectInteractRange))
                            {
                                GameObjectSingleton<ApplicationController>.Instance.GameUI.HandleSystemMessageInfo("You cannot reach that.");
                                GameObjectSingleton<ApplicationController>.Instance.GameUI.ChatWindow.SystemMessage("You cannot reach that.", "info");
                            }
                            else
                            {
                                GameObjectSingleton<ApplicationController>.Instance.Player.DoPickup(lastPrimaryClickObj.DynamicInst);
                            }

                            // Set whether or not the pickup happened, so the release does not also
                            // click the object or stop movement.
                            holdIsDrag = true;
                        }
                    }
                }
            }
            // Mouse was released before the hold delay expired
            else if (Input.GetMouseButtonUp(c_MousePrimaryButton))
            {
                // A release before the hold threshold counts as a click: target request first,
                // then dropping the carried object, then the object's own click, and the first
                // that applies wins.
                if (!isHolding)
                {
                    // Click is either for targeting, dropping, or activating an object
                    if (!ProcessTargetRequest() && !TryDropObject() && lastPrimaryClickObj != null && !lastPrimaryClickObj.InteractionDisabled && !lastPrimaryClickObj.IsPermanent && lastPrimaryClickObj != GameObjectSingleton<ApplicationController>.Instance.Player)
                    {
                        lastPrimaryClickObj.HandleClick();
                    }
                }
                // Mark that we've stopped holding
                else if (!holdIsDrag)
                {
                    // A plain hold was running toward the mouse, so releasing it stops the player.
                    GameObjectSingleton<ApplicationController>.Instance.Player.StopPathing(0.0f);
                }

                isHolding = false;
                holdIsDrag = false;
                lastPrimaryClickObj = null;
            }
        }

        // Somewhere along the way isHolding got set to true, but mouse is up. reset isHolding
        if (!Input.GetMouseButtonDown(c_MousePrimaryButton) && isHolding && GameObjectSingleton<ApplicationController>.Instance.Player.ServerAllowPathFinding)
        {
            // Runs every frame of a hold except the press frame: while held it keeps steering, and
            // on release it stops unless the player is pathing to an object.
            bool pathfinding = GameObjectSingleton<ApplicationController>.Instance.Player.ServerForceEnablePathfinding;

            // We were holding the primary button, and pathfinding should be enabled, so run in the direction of the mouse (fake a moveFlags of 0)
            if (Input.GetMouseButton(c_MousePrimaryButton) && (PathfindingEnabled || pathfinding))
            {
                RunInDirectionOfMouse();
            }
            // No longer holding the mouse button, so if we've been following a path, stop pathing
            else if (Input.GetMouseButtonUp(c_MousePrimaryButton) && (PathfindingEnabled || pathfinding) &&
                GameObjectSingleton<ApplicationController>.Instance.Player.pathTargetObj == 0)
            {
                // A non-zero pathTargetObj means the player is walking to an object, and that path
                // is left running.
                GameObjectSingleton<ApplicationController>.Instance.Player.StopPathing(0.0f);
            }
        }
        
        // Reset isHolding state in the case of particularly short holding times (in which case, it wouldn't have been checked in the manual reset upon mouse-up, since at the far end of that conditional tree)
        if (!Input.GetMouseButton(c_MousePrimaryButton))
        {
            // Catches holds that ended in a frame the branches above did not reach.
            isHolding = false;
            holdIsDrag = false;
        }

        // Manage timer for alt turn during hold
        if (Input.GetMouseButtonDown(c_MouseSecondaryButton))
        {
            lastSecondaryClickTime = Time.time;
        }

        // A secondary release within holdDelay over a dynamic object counts as an alt-click, for
        // example a release 0.1 s after the press.
        if (Input.GetMouseButtonUp(c_MouseSecondaryButton) && mouseOverObject != null && !mouseOverObject.IsPermanent && Time.time - lastSecondaryClickTime < holdDelay)
        {
            mouseOverObject.DynamicInst.HandleMouseAltClick();
        }

        // Holding the secondary button rotates the camera by the horizontal pixel movement since
        // last frame.
        if(Input.GetMouseButton(c_MouseSecondaryButton))
        {
            float xDiff = Input.mousePosition.x - lastMousePos.x;
            CameraRotator.AddInput(xDiff);
        }

        // Holding the middle button over a living mobile makes it the current target.
        if (Input.GetMouseButton(2))
        {
            ClientObject mo = Instance.MouseOverObject;
            if (mo != null && mo != Instance.CurrentTarget && !mo.IsPermanent && mo.DynamicInst is MobileInstance &&
                !((MobileInstance)mo.DynamicInst).IsDead)
            {
                Instance.SetCurrentTarget(mo.DynamicInst);
            }
        }
    }

    // Do classic-style mouse control (WoW-like, with instant action in the direction of the mouse on click)
    private void DoClassicControlScheme(DynamicObject carryObject)
    {
        // Unlike the WASD scheme, the hold branch re-checks every frame until a drag happens. Any
        // release without a drag clicks, and a release after a drag while carrying drops the
        // object. Movement comes from the secondary button rather than from a primary hold.
        if (!IsDraggingPanel)
        {
            // Primary (left) mouse button starting hold - manage timer for dropdown actions
            if (Input.GetMouseButtonDown(c_MousePrimaryButton))
            {
                lastPrimaryClickTime = Time.time;
                lastPrimaryClickScreenPos = Input.mousePosition;
                lastPrimaryClickObj = mouseOverObject;

                if (GameObjectSingleton<ApplicationController>.Instance.Player.ServerAllowPathFinding && (PathfindingEnabled || GameObjectSingleton<ApplicationController>.Instance.Player.ServerForceEnablePathfinding) && CurTargetRequestType == TargetRequestType.None && carryObject == null)
                {
                    if (mouseOverObject != null && !mouseOverObject.InteractionDisabled && !mouseOverObject.IsPermanent && mouseOverObject != GameObjectSingleton<ApplicationController>.Instance.Player)
                    {
                        // Pathing to interact with an object
                        if (!GameObjectSingleton<ApplicationController>.Instance.Player.IsInInteractRange(mouseOverObject))
                        {
                            if (mouseOverObject != null && !mouseOverObject.IsPermanent && mouseOverObject != Instance.CurrentTarget && mouseOverObject.DynamicInst is MobileInstance && !((MobileInstance)mouseOverObject.DynamicInst).IsDead)
                            {
                                SetCurrentTarget(mouseOverObject.DynamicInst);
                            }

                            if ((MouseOverObject.DynamicInst as MobileInstance) == null || GameObjectSingleton<ApplicationController>.Instance.Player.ServerAllowPathFindToMobileTarget)
                            {
                                GameObjectSingleton<ApplicationController>.Instance.Player.SetPathObject(mouseOverObject);
                            }
                        }
                    }
                    // Pathing because there was an open spot of ground that we clicked on
                    else
                    {
                        RunToMouseLocation(false);
                    }
                }
            }
            // Primary mouse button is still down, check if the hold delay has ended (check whether near enough to click to consider a drag)
            else if (!holdIsDrag && Input.GetMouseButton(c_MousePrimaryButton))
            {
                // Recomputed on every held frame, since this branch stops only after holdIsDrag is
                // set.
                isHolding = Time.time >= (lastPrimaryClickTime + holdDelay);

                // Hold action can only be done if nothing is carried, if it's in the world, is moveable, and if the object isn't the player
                if (lastPrimaryClickObj != null && !lastPrimaryClickObj.IsPermanent && lastPrimaryClickObj.DynamicInst != GameObjectSingleton<ApplicationController>.Instance.Player && ClientObjectManager.Instance.GetCarriedObject() == null)
                {
                    float dragDelta = Vector3.Distance(lastPrimaryClickScreenPos, Input.mousePosition);
                    if (GameObjectSingleton<ApplicationController>.Instance.Player.ServerAllowMobileBarDrags && dragDelta > dragDistance && lastPrimaryClickObj.DynamicInst is DestructibleInstance)
                    {
                        ulong id = lastPrimaryClickObj.DynamicInst.ObjectId;

                        UnitFramePanel newPanel = (UnitFramePanel)FloatingPanelManager.Instance.AddPanel(FloatingPanelManager.Instance.UnitFramePrefab, "UnitFrame" + id);
                        newPanel.Initialize(id, true);
                        holdIsDrag = true;
                    }
                    // Either we've dragged far enough, or we've held the mouse button down the required time and the object isn't anchored
                    else if ((dragDelta > dragDistance || isHolding) && lastPrimaryClickObj.DynamicInst.Weight != -1)
                    {
                        if (!GameObjectSingleton<ApplicationController>.Instance.Player.IsInInteractRange(lastPrimaryClickObj.transform, objectInteractRange))
                        {
                            GameObjectSingleton<ApplicationController>.Instance.GameUI.HandleSystemMessageInfo("You cannot reach that.");
                            GameObjectSingleton<ApplicationController>.Instance.GameUI.ChatWindow.SystemMessage("You cannot reach that.", "info");
                        }
                        else
                        {
                            GameObjectSingleton<ApplicationController>.Instance.Player.DoPickup(lastPrimaryClickObj.DynamicInst);
                        }

                        holdIsDrag = true;
                    }
                }
            }
            // Mouse was released before the hold delay expired
            else if (Input.GetMouseButtonUp(c_MousePrimaryButton))
            {
                // Even a long press counts as a click here, provided it never became a drag.
                if (!holdIsDrag)
                {
                    // Click is either for targeting, dropping, or activating an object
                    if (!ProcessTargetRequest() && !TryDropObject() && lastPrimaryClickObj != null && lastPrimaryClickObj != null && !lastPrimaryClickObj.InteractionDisabled && !lastPrimaryClickObj.IsPermanent && lastPrimaryClickObj != GameObjectSingleton<ApplicationController>.Instance.Player)
                    {
                        lastPrimaryClickObj.HandleClick();
                    }
                }
                else if (carryObject)
                {
                    TryDropObject();
                }

                holdIsDrag = false;
                lastPrimaryClickObj = null;
            }
        }

        // Reset isHolding state in the case of particularly short holding times (in which case, it wouldn't have been checked in the manual reset upon mouse-up, since at the far end of that conditional tree)
        if (!Input.GetMouseButton(c_MousePrimaryButton))
        {
            isHolding = false;
            holdIsDrag = false;
        }

        if (Input.GetMouseButtonDown(c_MouseSecondaryButton))
        {
            lastSecondaryClickTime = Time.time;
            lastSecondaryClickObj = mouseOverObject;
            lastSecondaryClickScreenPos = Input.mousePosition;
            // Pressing on empty ground or a permanent object cancels autorun and starts running
            // toward the mouse at once.
            if (lastSecondaryClickObj == null || lastSecondaryClickObj.IsPermanent)
            {
                ToggleAutorunAction.IsActive = false;
                RunInDirectionOfMouse();
            }
        }
        else if (Input.GetMouseButton(c_MouseSecondaryButton) && lastSecondaryClickInWorld && (lastSecondaryClickObj == null || lastSecondaryClickObj.IsPermanent || Time.time - lastSecondaryClickTime >= holdDelay ||
            Vector3.Distance(lastSecondaryClickScreenPos, Input.mousePosition) > 10.0f))
        {
            // Running continues while the button stays down after a press in the world, when any
            // one holds: no object, a permanent object, a hold of at least holdDelay, or more than
            // 10 pixels of movement. A still press on a mobile released within 0.15 s never runs
            // and becomes an alt-click instead.
            ToggleAutorunAction.IsActive = false;
            RunInDirectionOfMouse();
            isHolding = true;
        }
        else if (Input.GetMouseButtonUp(c_MouseSecondaryButton))
        {
            // Every secondary release stops pathing, even after an alt-click.
            GameObjectSingleton<ApplicationController>.Instance.Player.StopPathing(0.0f);
            isHolding = false;
            if (Time.time - lastSecondaryClickTime < holdDelay && lastSecondaryClickObj != null && !lastSecondaryClickObj.IsPermanent && Vector3.Distance(lastSecondaryClickScreenPos, Input.mousePosition) < 10.0f)
            {
                lastSecondaryClickObj.DynamicInst.HandleMouseAltClick();
            }
        }

        // Autorun steers toward the mouse every frame, except the secondary press frame, which
        // already moved.
        if (!Input.GetMouseButtonDown(c_MouseSecondaryButton) && ToggleAutorunAction.IsActive)
        {
            RunInDirectionOfMouse();
        }

        // In the classic scheme the middle button rotates the camera, because the secondary button
        // is used for movement.
        if(Input.GetMouseButton(2))
        {
            float xDiff = Input.mousePosition.x - lastMousePos.x;
            // This uses the CameraRotator property, which finds the component on first use.
            CameraRotator.AddInput(xDiff);
        }

        // Mouse button 3 targets a living mobile under the mouse here, in place of the middle
        // button used by the WASD scheme.
        if (Input.GetMouseButton(3))
        {
            ClientObject mo = Instance.MouseOverObject;
            if (mo != null && !mo.IsPermanent && mo != Instance.CurrentTarget && mo.DynamicInst is MobileInstance &&
                !((MobileInstance)mo.DynamicInst).IsDead)
            {
                Instance.SetCurrentTarget(mo.DynamicInst);
            }
        }
    }

    // Does all input updating that happens in the world view (that is, clicking, and not in or on a window)
    void DoWorldInputUpdate()
    {
        // The carry slot is updated before the player check, so a carried object keeps following
        // the mouse in every case.
        DynamicObject carryObject = ClientObjectManager.Instance.GetCarriedObject();
        UpdateCarrySlot(carryObject);

        if (GameObjectSingleton<ApplicationController>.Instance.Player == null)
        {
            return;
        }

        // While the transform editor holds the mouse, no world clicks or hover changes are
        // processed.
        if (ClientObjectTransformEditor.Instance != null && ClientObjectTransformEditor.Instance.MouseHasFocus)
        {
            return;
        }

        // Check if we are in the world or not
        if (UICamera.hoveredObject == null && activePanel == null)
        {
            // Remembers whether each press started in the world; the classic scheme only hold-runs
            // for secondary presses that began there.
            if (Input.GetMouseButtonDown(c_MousePrimaryButton))
            {
                lastPrimaryClickInWorld = true;
            }

            if (Input.GetMouseButtonDown(c_MouseSecondaryButton))
            {
                lastSecondaryClickInWorld = true;
            }
            ToggleGodView.AllowScreenEdgeMove = true;

            // Take reference of old mouseover object
            ClientObject oldMouseOverObject = mouseOverObject;

            // The picker's result is overridden below when the mouse is over an object handle or
            // an equipped item.
            ObjectPicker.UpdateMouseOverObject(Input.mousePosition);
            mouseOverObject = ObjectPicker.MouseOverObject;

            if(ObjectHandleManager.Instance != null && ObjectHandleManager.Instance.IsMouseOverHandle())
            {
                mouseOverObject = null;
            }

            // If we're mousing over equipped items, make the object that is wearing them the mouseOverObject and leave it at that (for now)
            if (mouseOverObject != null && mouseOverObject.DynamicInst != null && mouseOverObject.DynamicInst.IsEquipped)
            {
                // Hovering an equipped item treats the wearer, found by the item's ContainerId, as
                // the object under the mouse.
                mouseOverObject = ClientObjectManager.Instance.GetClientObjectById(mouseOverObject.DynamicInst.ContainerId);
            }

            // Runs after the overrides above so enter and exit events go to the object actually
            // chosen.
            HandleObjectInputEvents(oldMouseOverObject);

            // Process supported keyboard/mouse combos, using the player's selected control scheme variant
            if (CurControlScheme == MouseControlScheme.WASD)
            {
                // The WASD scheme uses the default handler; every other scheme value uses the
                // classic handler.
                DoDefaultControlScheme(carryObject);
            }
            else
            {
                DoClassicControlScheme(carryObject);
            }

            // WASD-style moving won't get handled here because the WASD block (below) should preempt everything inside this block.
            // classic-style moving should make it here and be handled below OR above, so long as there isn't a preemptive UI input swallow.

            // Process scroll wheel (pretty much always just for the camera, since left clicking on world is basically the only
            // way to even get to this windows outside the window being swallowed and the mouse scroll still being processed

            CameraPath.AddInput(Input.GetAxis("Mouse ScrollWheel"));
        }
        // We're over a non-world, non-container window of some type
        else
        {
            if (Input.GetMouseButtonDown(c_MousePrimaryButton))
            {
                lastPrimaryClickInWorld = false;
            }

            if (Input.GetMouseButtonDown(c_MouseSecondaryButton))
            {
                lastSecondaryClickInWorld = false;
            }

            // God-view edge scrolling is switched off while the mouse is over UI.
            ToggleGodView.AllowScreenEdgeMove = false;

            // Mouse was held, but the window got in the way. We stop running.
            if (isHolding && !holdIsDrag)
            {
                // Releasing the movement button over UI still ends a run: primary for the WASD
                // scheme, secondary otherwise. Here StopPathing is given 0.5 instead of 0.
                if (Input.GetMouseButtonUp(CurControlScheme == MouseControlScheme.WASD ? c_MousePrimaryButton : c_MouseSecondaryButton))
                {
                    isHolding = false;
                    GameObjectSingleton<ApplicationController>.Instance.Player.StopPathing(0.5f);
                }
            }

            // If we mouse off an object, tell it so
            List<FloatingPanel> allOpenPanels = FloatingPanelManager.Instance.GetAllMouseOverPanels(Input.mousePosition);
            // Set when any hovered panel is neither a ContainerPanel nor a DynamicWindow with the
            // mouse over a container element.
            bool containerIsOpen = false;
            foreach (FloatingPanel panel in allOpenPanels)
            {
                if (!(panel is ContainerPanel))
                {
                    if (!(panel is DynamicWindow) || !((DynamicWindow)panel).IsMouseOverContainerElement())
                    {
                        containerIsOpen = true;
                    }
                }
            }

            // Ends the hover on an object lying in the world, or on any object when the flag above
            // is set; contained objects otherwise keep their hover state.
            if (mouseOverObject != null && !mouseOverObject.IsPermanent && (mouseOverObject.DynamicInst.ContainerId == 0 || containerIsOpen))
            {
                if (mouseOverObject.DynamicInst != null)
                {
                    mouseOverObject.DynamicInst.HandleMouseExit();
                }
                mouseOverObject = null;
            }
        }

        // Check if we're running towards world point or not
        if (isHolding && !holdIsDrag && carryObject == null)
        {
            // During a plain hold with nothing carried, the player turns toward the mouse while
            // their frozen state is Running.
            CheckAltTurn();
        }

        lastFrozenState = GameObjectSingleton<ApplicationController>.Instance.Player.FrozenState;
    }

    // Whether this button was clicked in the world previously
    private bool lastPrimaryClickInWorld = false;
    /// <summary>
    /// Stays true between presses; the classic secondary-hold check reads it on every held frame.
    /// </summary>
    private bool lastSecondaryClickInWorld = false;

    /// <summary>
    /// Keeps the carry slot under the mouse, 10 units in front of the main camera, and resets the
    /// carried object's colour and inventory state. Over a container texture or element the slot is
    /// left alone, so container panels can place it.
    /// </summary>
    void UpdateCarrySlot(DynamicObject carryObject)
    {
        bool mouseOverContainerPanel = (activePanel as ContainerPanel) != null && ((ContainerPanel)activePanel).IsMouseOverContainerTexture(Input.mousePosition);
        bool mouseOverContainerDynamicWindow = (activePanel as DynamicWindow) != null && ((DynamicWindow)activePanel).IsMouseOverContainerElement();
        if (!mouseOverContainerPanel && !mouseOverContainerDynamicWindow)
        {
            // If we aren't over a container, reattach the carried object
            if (carryObject != null)
            {
                ClientObjectManager.Instance.CarrySlot.position = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 10.0f));
                carryObject.ClearOverrideColor();
                InventoryObject io = carryObject.GetComponent<InventoryObject>();
                if (io != null)
                {
                    io.OnExitInventory();
                }
            }
        }
    }

    /// <summary>
    /// Fires exit on the old dynamic object and enter on the new one only when they differ, so an
    /// unchanged hover sends no events.
    /// </summary>
    void HandleObjectInputEvents(ClientObject _oldMouseOverObject)
    {
        // The object the mouse cursor is not mousing over should get a chance to perform its exit event
        if (_oldMouseOverObject != null && !_oldMouseOverObject.IsPermanent && mouseOverObject != _oldMouseOverObject)
        {
            _oldMouseOverObject.DynamicInst.HandleMouseExit();
        }

        // The object the mouse cursor is mousing over this frame should get a chance to perform its enter event
        if (mouseOverObject != null && !mouseOverObject.IsPermanent && mouseOverObject != _oldMouseOverObject)
        {
            mouseOverObject.DynamicInst.HandleMouseEnter();
        }
    }

    // Update mouse cursor visual to indicate state and clickability 
    public void UpdateCursor()
    {
        // Chooses one cursor in priority order: god-view screen-edge arrow, cast progress, target
        // request, object hover cursor, combat pointer, container item hover, pressed pointer,
        // default.
        if (_player == null)
        {
            return;
        }

        if (rtsMouseComp == null && RtsCamera.Instance != null)
        {
            rtsMouseComp = RtsCamera.Instance.GetComponent<RtsCameraMouse>();
        }

        CustomCursor newCursor = cursorLookup["PointerDefault"];
        // The edge arrow is used only when a "Point"+direction entry exists, such as "PointLeft".
        if (rtsMouseComp != null && ToggleGodView.IsOn && !UICamera.hoveredObject && activePanel == null &&
            rtsMouseComp.ScreenEdgeDirection != null &&
            cursorLookup.ContainsKey("Point" + rtsMouseComp.ScreenEdgeDirection))
        {
            newCursor = cursorLookup["Point" + rtsMouseComp.ScreenEdgeDirection];
        }
        // Is there an active casting bar? Use the casting cursor variants!
        else if (IsCastingSpell)
        {
            // Get total time casting
            float totalTime = castEndTimeSecs - castStartTimeSecs;

            // Get what index of the cast to use for clamping (and stepping down to integer value)
            int index = (int)Math.Floor((((Time.time - castStartTimeSecs) / totalTime) * 100) / 25);
            newCursor = cursorLookup["Target" + index];
        }
        else if (CurTargetRequestType != TargetRequestType.None)
        {
            newCursor = cursorLookup["Target4"];
        }
        // Are we hovering over a clickable world object? Show a special cursor!
        else if (mouseOverObject != null && mouseOverObject.HoverCursor != null)
        {
            // The object's HoverCursor must be a key added in Start.
            newCursor = cursorLookup[mouseOverObject.HoverCursor];
        }
        // If we're in combat mode, use the combat mode cursors
        else if (_player.IsInCombatMode())
        {
            if (Input.GetMouseButton(c_MousePrimaryButton) || Input.GetMouseButton(c_MouseSecondaryButton))
            {
                newCursor = cursorLookup["PointerCombatClick"];
            }
            else
            {
                newCursor = cursorLookup["PointerCombat"];
            }
        }
        // Do actual menu cursor thing
        else if (activePanel != null)
        {
            ContainerPanel containerPanel = activePanel as ContainerPanel;
            if (containerPanel != null && containerPanel.MouseOverObject != null && containerPanel.MouseOverObject.HoverCursor != null)
            {
                newCursor = cursorLookup[containerPanel.MouseOverObject.HoverCursor];
            }
        }
        // Normal mouse click
        else if (Input.GetMouseButton(c_MousePrimaryButton) || Input.GetMouseButton(c_MouseSecondaryButton))
        {
            newCursor = cursorLookup["PointerDefaultClick"];
        }
        // Normal cursor
        else
        {
            newCursor = cursorLookup["PointerDefault"];
        }

        // Cursor.SetCursor is called only when the chosen entry changes, by reference.
        if (newCursor != curMouseCursor)
        {
            curMouseCursor = newCursor;
            Cursor.SetCursor(newCursor.CursorTexture, newCursor.Hotspot, CursorMode.Auto);
        }
    }

    /// <summary>
    /// The object that CreatePlacementPreview builds and ClearTargetRequest destroys.
    /// </summary>
    private PlacementPreview placementPreviewObj;

    // Clears target request and kills preview etc
    private void ClearTargetRequest()
    {
        // Goes through the property so the UI sees the reset, then removes any preview and
        // refreshes the quick-key markers.
        CurTargetRequestType = TargetRequestType.None;

        // Kill the preview object, if it is active
        if (placementPreviewObj != null)
        {
            Destroy(placementPreviewObj.gameObject);
        }

        UpdateTargetQuickKeys();
    }

    /*
     * 
     *  CONTROL SCHEMES
     *  
     */

    // The different ways in which player controls for mouse-movement are usable
    public enum MouseControlScheme
    {
        /// <summary>
        /// DoWorldInputUpdate sends WASD to DoDefaultControlScheme, and Default to
        /// DoClassicControlScheme.
        /// </summary>
        Default,
        WASD
    }

    #region WASD

    // Handles controlling the player with a mouse and WASD-style hotkeys
    public class WASDController
    {
        // A combination of directions
        [Flags]
        public enum MoveFlags
        {
            /// <summary>
            /// Flag values can be combined, but ApplyDirection handles only one direction per call.
            /// </summary>
            None = 0,
            Forward = 0x1,
            Back = 0x2,
            Left = 0x4,
            Right = 0x8
        };

        // Whether a direction has been set this frame
        private bool directionApplied;
        // Whether the key for a direction has been released this frame
        private bool directionReleased;
        // The combined destination of all directions pressed this frame
        private Vector3 destination;

        // Clears all key states and directions applied this frame
        public void StartFrame()
        {
            // Resets the frame's state only while a player exists, so nothing is cleared before
            // login.
            if (GameObjectSingleton<ApplicationController>.Instance.Player != null)
            {
                directionApplied = false;
                directionReleased = false;
                destination = Vector3.zero;
            }
        }

        // Set a single direction, adding to the combined destination based on the current camera's location
        public void ApplyDirection(MoveFlags _direction)
        {
            // For a combined value only the first matching flag counts, checked in the order
            // Forward, Back, Right, Left. Separate calls add up: Forward then Right gives camera
            // forward*2 + camera right*2.
            if ((_direction & MoveFlags.Forward) == MoveFlags.Forward)
            {
                destination += Camera.main.transform.forward * c_SingleMoveDistance;
            }
            else if ((_direction & MoveFlags.Back) == MoveFlags.Back)
            {
                destination -= Camera.main.transform.forward * c_SingleMoveDistance;
            }
            else if ((_direction & MoveFlags.Right) == MoveFlags.Right)
            {
                destination += Camera.main.transform.right * c_SingleMoveDistance;
            }
            else if ((_direction & MoveFlags.Left) == MoveFlags.Left)
            {
                destination -= Camera.main.transform.right * c_SingleMoveDistance;
            }

            directionApplied = true;
        }

        // Mark that a direction key was released this frame
        public void DirectionReleased()
        {
            // Lets ProcessMovement stop the player when a key was released and no direction is
            // held this frame.
            directionReleased = true;
        }

        // Do player path updates based on these states and the current mouse control scheme
        public void ProcessMovement()
        {
            // Ignore waiting on client stops if the server is controlling the movement target currently
            LocalPlayer _localPlayer = GameObjectSingleton<ApplicationController>.Instance.Player;
            // While client-side movement is following a path, this frame's keys are ignored so the
            // path is not overridden.
            if (_localPlayer != null && _localPlayer.MovementType == MobileMovementType.Client && _localPlayer.HasMovementPath())
            {
                return;
            }

            // No direction was applied, and we just stopped pressing a direction button on this frame, and there's no autorun necessitating the player continue moving
            if (!directionApplied && GameObjectSingleton<ApplicationController>.Instance.InputController.CurControlScheme == MouseControlScheme.WASD && ToggleAutorunAction.IsActive)
            {
                // With autorun on in the WASD scheme and no key pressed, the player keeps moving
                // along the camera's forward.
                destination += Camera.main.transform.forward * c_SingleMoveDistance;
                directionApplied = true;
            }

            if (directionApplied)
            {
                // Drops the camera's pitch. For example, forward (0,-0.5,0.87) times 2 gives
                // (0,-1,1.74), which becomes (0,0,1.74).
                destination.y = 0;

                if (GameObjectSingleton<ApplicationController>.Instance.Player.IsWalking)
                {
                    GameObjectSingleton<ApplicationController>.Instance.Player.SetWalkDirection(destination);
                }
                else
                {
                    GameObjectSingleton<ApplicationController>.Instance.Player.SetRunDirection(destination);
                }
                // Pushes back mouse-direction updates by half the throttle so key movement is not
                // overwritten in the same moment.
                GameObjectSingleton<ApplicationController>.Instance.InputController.NextPlayerPathUpdate = Time.time + (c_playerPathUpdateFreqSecs / 2.0f);
            }
            // Directions weren't pressed this frame, and last frame (or earlier) one of the directions was released
            else if (directionReleased)
            {
                // No direction held but one released this frame: autorun is cancelled and the
                // player stops.
                ToggleAutorunAction.IsActive = false;
                GameObjectSingleton<ApplicationController>.Instance.Player.StopPathing(0.0f);
            }
        }
    }

    #endregion
}

/*
 * Builds and drives a tabbed settings window with five pages: audio, graphics, options, mouse
 * scheme and key bindings. Start fills every widget from PlayerPrefs where a key is stored and
 * otherwise from the engine's current value. Start must run after Awake, because it reads the
 * frame-cap toggle map that Awake builds. Audio, UI scale, chat sizes and gameplay toggles take
 * effect and are saved as soon as their widget changes. Quality, resolution, fullscreen, ambient
 * occlusion, water reflections and the frame cap are only staged; OnApplyClicked writes them out,
 * and the Apply button is enabled only while something is pending. The key-binding page shows a
 * scrolling window of twelve rows from a pool built once in Start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using UnityEngine;
using UnityEngine.PostProcessing;
using Object = System.Object;

public class SettingsPanel : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, so it stays null until this panel's first Start has run.
    /// </summary>
    public static SettingsPanel Instance;

    public GameObject RemapDialog;

    public UIImageButton AudioButton, GraphicsButton, OptionsButton, MouseControlButton, KeyboardControlButton;

    public GameObject AudioParent, GraphicsParent, OptionsParent, MouseControlParent, KeyboardControlParent;

        //Audio
    public UISlider MasterWidget;
    public UISlider SoundWidget, MusicWidget, AmbienceWidget;

        //Graphics
    public UISlider ScaleWidget;

    public UIPopupList QualityWidget, ResolutionWidget;

    public UIToggle FullscreenWidget, AmbientOcclusionWidget, WaterReflectionsWidget;

    public UIImageButton ApplyButton;

        //Options
    public UIToggle TargetQuickKeys;
    public UIToggle AutozoomEnabled;
    public UIToggle AutotargetButton;

    public UIPopupList OverheadChatSizeWidget;
    public UIPopupList ChatWindowSizeWidget;

        //Mouse
    public UIToggle WASDButton;
    public UIToggle DefaultButton;

    public GameObject WASDControlsRoot, DefaultControlsRoot;

        //Keyboard
    public GameObject KeyboardControlListRoot;
    public GameObject KeyboardControlEntryPrefab;
    public UIScrollBar KeyboardControlScrollBar;

    public UIToggle PathfindingButton;
    public UIToggle AutoattackButton;
    public UIToggle FPSLock30;
    public UIToggle FPSLock60;
    public UIToggle FPSLockUnlimited;

    /// <summary>
    /// Taken from the same GameObject in Start; OnButtonHover and OnButtonClick call it without a
    /// null check.
    /// </summary>
    private FMODUISound UISound;

    /// <summary>
    /// The cur* fields hold what has been applied, and the new* fields hold what the popups have
    /// staged. OnApplyClicked compares each pair to decide what to change.
    /// </summary>
    private int curQuality;
    private bool curFullscreen;
    private string curResolution    = "";
    private string newResolution    = "";
    private int newQuality;

    /// <summary>
    /// With no stored key, ambient occlusion starts on and water reflections start off.
    /// </summary>
    private bool curAOEnabled           = true;
    private bool curReflectionsEnabled;

    /// <summary>
    /// The window size to use when not fullscreen. Start seeds it from the current window, or with
    /// 1024x768 if the game starts fullscreen. OnApplyClicked refreshes it from Screen just before
    /// switching into fullscreen.
    /// </summary>
    private Resolution windowRes;

    /// <summary>
    /// Holds 30, 60 or -1. It is passed unchanged to Application.targetFrameRate, where -1 asks for
    /// the platform default rate.
    /// </summary>
    private int fpsCap = 60;
    private Dictionary<int, UIToggle> fpsCaps;

    /// <summary>
    /// Maps popup labels to quality level indices 0 to 5. The same index selects entries in
    /// defaultReflections and defaultAO.
    /// </summary>
    private Dictionary<String, int> QualityIndex = new Dictionary<string, int>()
        {
            {"Very Low", 0},
            {"Low", 1},
            {"Medium", 2},
            {"High", 3},
            {"Very High", 4},
            {"Ultra", 5},
        };

    /// <summary>
    /// Per-quality defaults indexed by level. For example, choosing "Very High" (4) turns
    /// reflections off and AO on, and "Ultra" (5) turns both on.
    /// </summary>
    private bool[] defaultReflections = new bool[]{ false, false, false, false, false, true };
    private bool[] defaultAO = new bool[]{ false, false, false, false, true, true };

    /// <summary>
    /// Parallel arrays: index i pairs a font size with its label, so 16 goes with "Medium". Lookups
    /// find the index in one array and read the other.
    /// </summary>
    private int[] chatSizes = new int[]{13, 16, 19};
    private String[] chatSizeStrs = new String[]{"Small", "Medium", "Large"};

    /// <summary>
    /// Produces text such as "1920x1080". It is used both as the popup item text and as the stored
    /// fsResolution value, so StringToResolution must parse the same form.
    /// </summary>
    private String ResolutionToString(Resolution _res)
    {
        return _res.width + "x" + _res.height;
    }

    /// <summary>
    /// Splits on 'x' and falls back to the current resolution unless there are exactly two parts.
    /// It then returns the first entry of Screen.resolutions with a matching width and height.
    /// </summary>
    private Resolution StringToResolution(String _resStr)
    {
        String[] dims = _resStr.Split('x');
        if (dims.Length != 2)
        {
            return Screen.currentResolution;
        }
        // Convert.ToInt32 throws a FormatException if either part is not a number.
        int width = Convert.ToInt32(dims[0]);
        int height = Convert.ToInt32(dims[1]);

        Resolution foundRes = Screen.resolutions.FirstOrDefault(item => ((item.width == width) && (item.height == height)));

        // FirstOrDefault yields the all-default struct when nothing matches, which this test
        // detects and answers with the current resolution.
        if (foundRes.Equals(default(Resolution)))
        {
            return Screen.currentResolution;
        }
        return foundRes;
    }

    /// <summary>
    /// Awake runs before Start, so the cap-to-toggle map exists by the time Start checks the stored
    /// cap and OnFPSLockChanged looks up toggles.
    /// </summary>
    void Awake()
    {
        this.fpsCaps = new Dictionary<int, UIToggle>()
        {
            {30, FPSLock30},
            {60, FPSLock60},
            {-1, FPSLockUnlimited}
        };
    }

    void Start()
    {
        Instance = this;
        UISound = this.gameObject.GetComponent<FMODUISound>();

        // Must follow the UISound lookup, because OnTabClicked plays a click sound. The Options
        // page opens first only if the Options button's object is named "Options".
        OnTabClicked(OptionsButton.gameObject);

        //Grab default (or stored) values for each option

        // AUDIO
        float masterVol, asdf;
        // getVolume returns two values; only the first is kept, and the second lands in asdf and
        // is ignored. A stored value then replaces the VCA's live volume for the slider.
        RuntimeManager.GetVCA("vca:/MASTER").getVolume(out masterVol, out asdf);
        if (PlayerPrefs.HasKey("masterVolume"))
        {
            masterVol = PlayerPrefs.GetFloat("masterVolume");
        }
        MasterWidget.value = masterVol;

        float sfxVol;
        RuntimeManager.GetVCA("vca:/SFX").getVolume(out sfxVol, out asdf);
        if (PlayerPrefs.HasKey("soundVolume"))
        {
            sfxVol = PlayerPrefs.GetFloat("soundVolume");
        }
        SoundWidget.value = sfxVol;

        float musicVol;
        RuntimeManager.GetVCA("vca:/MUSIC").getVolume(out musicVol, out asdf);
        // The key "musicVolume2" must match the one OnMusicChange writes.
        if (PlayerPrefs.HasKey("musicVolume2"))
        {
            musicVol = PlayerPrefs.GetFloat("musicVolume2");
        }
        MusicWidget.value = musicVol;

        float ambVol;
        RuntimeManager.GetVCA("vca:/AMBIENCE").getVolume(out ambVol, out asdf);
        if (PlayerPrefs.HasKey("ambienceVolume"))
        {
            ambVol = PlayerPrefs.GetFloat("ambienceVolume");
        }
        AmbienceWidget.value = ambVol;

        // GRAPHICS

        // SCALE
        float scale = 0.0f;
        // With no stored scale, the slider starts at 0.
        if (PlayerPrefs.HasKey("uiScale"))
        {
            scale = PlayerPrefs.GetFloat("uiScale");
        }
        ScaleWidget.value = scale;

        // QUALITY
        curQuality = QualitySettings.GetQualityLevel();
        // A stored "qualityLevel2" overrides the engine's level for the widgets. Copying it into
        // newQuality leaves nothing pending. The reverse lookup gives a null key for a level
        // outside 0 to 5, which leaves the popup unchanged.
        if (PlayerPrefs.HasKey("qualityLevel2"))
        {
            curQuality = PlayerPrefs.GetInt("qualityLevel2");
        }
        newQuality = curQuality;
        string qualityKey = QualityIndex.FirstOrDefault(item => item.Value == curQuality).Key;
        if (qualityKey != null
            && qualityKey != "")
        {
            QualityWidget.value = qualityKey;
        }

        // RESOLUTION
        String currentResolution = ResolutionToString(Screen.currentResolution);
        // A stored "fsResolution" string wins over the screen's current size, but only if the
        // rebuilt list contains it.
        if (PlayerPrefs.HasKey("fsResolution"))
        {
            currentResolution = PlayerPrefs.GetString("fsResolution");
        }

        ResolutionWidget.Clear();

        // Only the last eight entries of Screen.resolutions are offered. For example, with 12
        // entries startIndex is 4, so entries 4 to 11 are listed.
        int startIndex = Math.Max(0, Screen.resolutions.Length - 8);

        foreach (var res in Screen.resolutions.Skip(startIndex))
        {
            string resStr = ResolutionToString(res);
            ResolutionWidget.AddItem(ResolutionToString(res));
        }

        // If the wanted text is not among the items, the first listed item is selected. Setting
        // both cur and new to the same value leaves no resolution change pending.
        if (ResolutionWidget.items.Contains(currentResolution))
        {
            ResolutionWidget.value = currentResolution;
        }
        else
        {
            ResolutionWidget.value = ResolutionWidget.items.First();
        }
        curResolution = newResolution = ResolutionWidget.value;

        // FULLSCREEN
        bool currentFullscreen = Screen.fullScreen;
        // windowRes records the windowed size only when actually windowed; a fullscreen start uses
        // 1024x768 as the size to drop back to.
        curFullscreen = currentFullscreen;
        FullscreenWidget.value = currentFullscreen;

        if (!currentFullscreen)
        {
            windowRes.width = Screen.width;
            windowRes.height = Screen.height;
        }
        else
        {
            windowRes.width = 1024;
            windowRes.height = 768;
        }

        // AMBIENT OCCLUSION
        if (PlayerPrefs.HasKey("ambientOcclusion"))
        {
            // Stored as 1 for on. The reflections widget is set further down, after the chat sizes
            // are read.
            curAOEnabled = (PlayerPrefs.GetInt("ambientOcclusion") == 1) ? true : false;
        }
        AmbientOcclusionWidget.value = curAOEnabled;

     //Water Reflections
        if (PlayerPrefs.HasKey("waterReflections"))
        {
            curReflectionsEnabled = (PlayerPrefs.GetInt("waterReflections") == 1) ? true : false;
        }

        // Chat sizes default to chatSizes[1], which is 16 or "Medium". A stored font size is
        // turned back into its label through the parallel arrays.
        int defaultChatSize = chatSizes[1];
        if (PlayerPrefs.HasKey("overheadChatSize"))
        {
            defaultChatSize = PlayerPrefs.GetInt("overheadChatSize");
        }
        OverheadChatSizeWidget.value = chatSizeStrs[Array.IndexOf(chatSizes, defaultChatSize)];

        defaultChatSize = chatSizes[1];
        if (PlayerPrefs.HasKey("chatWindowFontSize"))
        {
            defaultChatSize = PlayerPrefs.GetInt("chatWindowFontSize");
        }
        ChatWindowSizeWidget.value = chatSizeStrs[Array.IndexOf(chatSizes, defaultChatSize)];



        WaterReflectionsWidget.value = curReflectionsEnabled;


        // Cleared after every graphics widget has been filled, so the panel opens with no pending
        // change.
        ApplyButton.isEnabled = false;

            // OPTIONS
        bool quickKeys = OverheadPanel.ShowTargetQuickKeys;

        // The static value on OverheadPanel is the default; a stored flag overrides it.
        if (PlayerPrefs.HasKey("showTargetQuickKeys"))
        {
            quickKeys = (PlayerPrefs.GetInt("showTargetQuickKeys") == 1) ? true : false;
        }
        TargetQuickKeys.value = quickKeys;

        // MOUSE
        string controlScheme = "Default";
        if (PlayerPrefs.HasKey("mouseControlScheme"))
        {
            controlScheme = PlayerPrefs.GetString("mouseControlScheme");
        }

        // Any stored scheme other than "WASD" checks the Default toggle.
        if (controlScheme == "WASD")
        {
            WASDButton.value = true;
            DefaultButton.value = false;
        }
        else
        {
            DefaultButton.value = true;
            WASDButton.value = false;
        }

        WASDControlsRoot.SetActive(controlScheme == "WASD");
        DefaultControlsRoot.SetActive(controlScheme == "Default");

        // Default to of enabled, but on if we find the player-friendly version is already in the storage
        if (PlayerPrefs.HasKey("pathfindingEnabled") && PlayerPrefs.GetInt("pathfindingEnabled") > 0)
        {
            // Autoattack only applies with click-to-move, so its button is shown only when
            // pathfinding is stored as on. Its toggle is checked only when both flags are stored
            // positive.
            PathfindingButton.value = true;
            if (PlayerPrefs.HasKey("autoattackEnabled") && PlayerPrefs.GetInt("autoattackEnabled") > 0)
            {
                AutoattackButton.value = true;
            }
        }
        else
        {
            AutoattackButton.gameObject.SetActive(false);
        }

        // Autotarget reads the action's static state rather than PlayerPrefs.
        if (ToggleAutoTargetAction.IsActive)
        {
            AutotargetButton.value = true;
        }

        if (PlayerPrefs.HasKey("autozoomEnabled"))
        {
            AutozoomEnabled.value = PlayerPrefs.GetInt("autozoomEnabled") !=0 ?true :false;
        }

        // Create a list of key bindings
        KeyboardControlEntries = new KeyboardControlEntryWidget[InputController.Instance.AllKeyMappings.Length];

        // One row is built per key mapping, in AllKeyMappings order. Hotbar actions are labelled
        // by their 1-based slot, so HotbarIndex 0 shows as "Use Hotbar Slot 1". Each row keeps its
        // mapping, so the reset and scheme handlers can refresh its text.
        int index = 0;
        foreach (InputController.KeyMapping mapping in InputController.Instance.AllKeyMappings)
        {
            KeyboardControlEntryWidget control = NGUITools.AddChild(KeyboardControlListRoot, KeyboardControlEntryPrefab).GetComponent<KeyboardControlEntryWidget>();
            if (mapping.action is HotbarItemAction)
            {
                HotbarItemAction thisAction = (HotbarItemAction)mapping.action;
                control.ControlName.text = "Use Hotbar Slot " + (thisAction.HotbarIndex + 1);
            }
            else
            {
                control.ControlName.text = mapping.action.DisplayName;
            }
            control.ControlMapping.text = mapping.KeyString;
            control.InputMapping = mapping;

            KeyboardControlEntries[index] = control;
            index++;
        }

        // With no stored cap the value is -1. Only the toggle whose key equals the cap is checked,
        // so a stored value other than 30, 60 or -1 checks none.
        this.fpsCap = PlayerPrefs.HasKey("FPSLock") ? PlayerPrefs.GetInt("FPSLock") : -1;
        foreach (var cap in this.fpsCaps)
        {
            cap.Value.value = (this.fpsCap == cap.Key);
        }

        // Hides every row outside the first twelve before the page is first shown.
        UpdateControlList();
    }

    void Update()
    {
        // The scroll bar value runs from 0 to 1 across the hidden rows. For example, with 30 rows,
        // 18 are hidden; a value of 0.5 floors to index 9 and shows rows 9 to 20. The list is
        // rebuilt only when the index changes.
        int numHidden = Math.Max(0, KeyboardControlEntries.Length - numVisibleKeyControls);
        int newIndex = (int)Math.Floor(KeyboardControlScrollBar.value * numHidden);

        if (newIndex != startKeyControlIndex)
        {
            startKeyControlIndex = newIndex;
            UpdateControlList();
        }
    }

    public void OnTabClicked(GameObject _target)
    {
        // Every page is hidden and every tab button released before the chosen one is shown. A
        // target name that matches no case leaves all pages hidden.
        AudioParent.gameObject.SetActive(false);
        GraphicsParent.gameObject.SetActive(false);
        OptionsParent.gameObject.SetActive(false);
        MouseControlParent.gameObject.SetActive(false);
        KeyboardControlParent.gameObject.SetActive(false);

        AudioButton.forcePressed = false;
        GraphicsButton.forcePressed = false;
        OptionsButton.forcePressed = false;
        MouseControlButton.forcePressed = false;
        KeyboardControlButton.forcePressed = false;

        OnButtonClick();

        switch (_target.name)
        {
            case "Audio":
                AudioParent.gameObject.SetActive(true);
                AudioButton.forcePressed = true;
                break;
            case "Graphics":
                GraphicsParent.gameObject.SetActive(true);
                GraphicsButton.forcePressed = true;
                break;
            case "Options":
                OptionsParent.gameObject.SetActive(true);
                OptionsButton.forcePressed = true;
                break;
            case "Mouse":
                MouseControlParent.gameObject.SetActive(true);
                MouseControlButton.forcePressed = true;
                break;
            case "Keyboard":
                KeyboardControlParent.gameObject.SetActive(true);
                KeyboardControlButton.forcePressed = true;
                break;

            default:
                break;
        }
    }

    public void OnButtonHover()
    {
        this.UISound.OnMouseHover();
    }

    public void OnButtonClick()
    {
        this.UISound.OnMouseClick();
    }

    //Graphics
    public void OnQualityChange()
    {
        // UIPopupList.current is the popup that raised the callback. Unknown labels are ignored.
        // Apply is enabled only for a level different from the applied one, and the AO and
        // reflection toggles are reset to that level's defaults.
        OnButtonClick();

        String newQualityStr = UIPopupList.current.value;

        if (QualityIndex.ContainsKey(newQualityStr))
        {
            int newQualityVal = QualityIndex[newQualityStr];
            newQuality = newQualityVal;
            if (newQualityVal != curQuality)
            {
                ApplyButton.isEnabled = true;
            }

            bool defaultReflectionValue = defaultReflections[newQuality];
            WaterReflectionsWidget.value = defaultReflectionValue;

            bool defaultAOValue = defaultAO[newQuality];
            AmbientOcclusionWidget.value = defaultAOValue;
        }

    }

    public void OnResolutionChange()
    {
        OnButtonClick();

        String newResolutionStr = UIPopupList.current.value;
        // Only a choice that differs from the applied resolution is staged.
        if (newResolutionStr != curResolution)
        {
            newResolution = newResolutionStr;
            ApplyButton.isEnabled = true;
        }
    }

    public void OnChatWindowSizeChange()
    {
        OnButtonClick();

        String newSizeStr = UIPopupList.current.value;
        // Converts the label back to a font size through the parallel arrays. The static setting
        // is changed and saved only when the size actually differs.
        int newSizeIndex = Array.IndexOf(chatSizeStrs, newSizeStr);

        int nextChatWindowFontSize = chatSizes[newSizeIndex];
        if (nextChatWindowFontSize != ChatWindow.ChatFontSize)
        {
            ChatWindow.ChatFontSize = nextChatWindowFontSize;
            PlayerPrefs.SetInt("chatWindowFontSize", nextChatWindowFontSize);
        }
    }

    public void OnOverheadChatSizeChange()
    {
        OnButtonClick();

        String newSizeStr = UIPopupList.current.value;
        // Same label-to-size conversion as the chat window handler, applied to
        // OverheadPanel.OverheadChatSize.
        int newSizeIndex = Array.IndexOf(chatSizeStrs, newSizeStr);

        int nextOverheadChatSize = chatSizes[newSizeIndex];
        if (nextOverheadChatSize != OverheadPanel.OverheadChatSize)
        {
            OverheadPanel.OverheadChatSize = nextOverheadChatSize;
            PlayerPrefs.SetInt("overheadChatSize", nextOverheadChatSize);
        }
    }

    // Audio
    public void OnMasterChange()
    {
        // Audio changes skip the Apply button: the VCA is set and the value saved on every slider
        // change.
        RuntimeManager.GetVCA("vca:/MASTER").setVolume(MasterWidget.value);
        PlayerPrefs.SetFloat("masterVolume", MasterWidget.value);
    }

    public void OnSoundChange()
    {
        // The sound slider drives every VCA in the Master Bank except master, music and ambience,
        // so any other VCA counts as sound. Start reads only the SFX VCA to seed this slider.
        RuntimeManager.StudioSystem.getBank("bank:/Master Bank", out var bank);
        bank.getVCAList(out var vca);
        bank.getVCACount(out var vcaCount);
        
        for (int j = 0; j < vcaCount; j++)
        {
            vca[j].getPath(out var vcaPath);
            if (vcaPath != "vca:/MASTER" &&
                vcaPath != "vca:/MUSIC"  &&
                vcaPath != "vca:/AMBIENCE")
            {
                vca[j].setVolume(SoundWidget.value);
            }
            
        }
        PlayerPrefs.SetFloat("soundVolume", SoundWidget.value);
    }

    public void OnMusicChange()
    {
        RuntimeManager.GetVCA("vca:/MUSIC").setVolume(MusicWidget.value);
        PlayerPrefs.SetFloat("musicVolume2", MusicWidget.value);
    }

    public void OnAmbienceChange()
    {
        RuntimeManager.GetVCA("vca:/AMBIENCE").setVolume(AmbienceWidget.value);
        PlayerPrefs.SetFloat("ambienceVolume", AmbienceWidget.value);
    }

    public void OnScaleChange()
    {
        // UI scale is applied and saved immediately.
        ApplicationController.Instance.GameUI.SetUIScale(ScaleWidget.value);
        PlayerPrefs.SetFloat("uiScale", ScaleWidget.value);
    }

    public void OnFullscreenToggle()
    {
        // Fullscreen and the other graphics toggles only enable Apply; OnApplyClicked reads their
        // widget values directly.
        ApplyButton.isEnabled = true;
    }

    public void OnSettingsToggle()
    {
        ApplyButton.isEnabled = true;
    }

    void OnApplyClicked(GameObject _go)
    {
        OnButtonClick();

        // Each setting is written only when it differs from the applied value, and the applied
        // value is updated to match.
        if (newQuality != curQuality)
        {
            QualitySettings.SetQualityLevel(newQuality);
            PlayerPrefs.SetInt("qualityLevel2", newQuality);
            curQuality = newQuality;
        }


        // A resolution change, a fullscreen change or both cause a single SetResolution call
        // further down.
        bool shouldSetResolution = false;

        if (curResolution != newResolution)
        {
            PlayerPrefs.SetString("fsResolution", newResolution);
            curResolution = newResolution;
            shouldSetResolution = true;
        }

        bool newFullscreen = FullscreenWidget.value;
        if (newFullscreen != curFullscreen)
        {
            PlayerPrefs.SetInt("isFullscreen", Convert.ToInt32(newFullscreen));
            curFullscreen = newFullscreen;
            shouldSetResolution = true;

            // The windowed size is captured before going fullscreen so it can be restored later.
            // For example, windowed at 1280x720 with 1920x1080 picked: windowRes becomes 1280x720
            // and the screen goes 1920x1080 fullscreen. Toggling fullscreen off later sets
            // 1280x720 windowed.
            if (newFullscreen)
            {
                windowRes.width = Screen.width;
                windowRes.height = Screen.height;
            }
        }

        if (shouldSetResolution)
        {
            Resolution nextResolution = windowRes;
            // Fullscreen uses the staged popup resolution, parsed back into a Resolution; windowed
            // mode uses windowRes.
            if (curFullscreen)
            {
                nextResolution = StringToResolution(curResolution);
            }
            Screen.SetResolution(nextResolution.width, nextResolution.height, curFullscreen);
        }
        //Ambient Occlusion
        bool newAOEnabled = AmbientOcclusionWidget.value;
        // The AO flag is saved even when the game camera has no PostProcessingBehaviour; only the
        // profile change depends on finding one.
        if (newAOEnabled != curAOEnabled)
        {
            curAOEnabled = newAOEnabled;
            PlayerPrefs.SetInt("ambientOcclusion", Convert.ToInt32(newAOEnabled));
           
            PostProcessingBehaviour ppComponent = ApplicationController.Instance.GameCamera.GetComponent<PostProcessingBehaviour>();
            if (ppComponent)
            {
                ppComponent.profile.ambientOcclusion.enabled = newAOEnabled;
            }
        }
        //Water Reflections
        bool newReflectionsEnabled = WaterReflectionsWidget.value;
        // Reflections are switched through the static on AQUAS_Reflection.
        if (newReflectionsEnabled != curReflectionsEnabled)
        {
            curReflectionsEnabled = newReflectionsEnabled;
            PlayerPrefs.SetInt("waterReflections", Convert.ToInt32(newReflectionsEnabled));

            AQUAS_Reflection.SetRelectionsEnabled(newReflectionsEnabled);
        }

        // The frame cap is saved and applied on every Apply, whether or not it changed.
        PlayerPrefs.SetInt("FPSLock", this.fpsCap);
        Application.targetFrameRate = this.fpsCap;

        ApplyButton.isEnabled = false;
    }

    public void OnFPSLockChanged()
    {
        this.ApplyButton.isEnabled = true;
        // UIToggle.current is the toggle that raised the callback; its key in fpsCaps becomes the
        // staged cap.
        var toggle = UIToggle.current;
        foreach (var cap in this.fpsCaps)
        {
            if (toggle == cap.Value)
            {
                this.fpsCap = cap.Key;
                break;
            }
        }
    }

    void OnStuckClicked(GameObject _go)
    {
        ApplicationController.Instance.ClientModule.SendScriptCommand("stuck");
    }

    void OnResetWindowPositionsClicked(GameObject _go)
    {
        ApplicationController.Instance.ClientModule.SendScriptCommand("resetwindowpos");
    }

    void OnCloseClicked(GameObject _go)
    {
        // Plays the close sound and hides this panel's GameObject; the panel keeps its state for
        // the next time it opens.
        ApplicationController.Instance.PlayOnCloseWindow();
        gameObject.SetActive(false);
    }

    void OnLogoutClicked(GameObject _go)
    {
        ApplicationController.Instance.ExitGame(false, true);
    }

    void OnExitClicked(GameObject _go)
    {
        ApplicationController.Instance.ExitGame(true, false);
    }

    //Options

    public void OnShowTargetQuickKeysClicked()
    {
        OverheadPanel.ShowTargetQuickKeys = TargetQuickKeys.value;
        PlayerPrefs.SetInt("showTargetQuickKeys", (OverheadPanel.ShowTargetQuickKeys) ? 1 : 0);
    }

    public void OnAutozoomEnabledClicked()
    {
        GameObjectSingleton<ApplicationController>.Instance.Player.AutozoomEnabled = AutozoomEnabled.value;
        PlayerPrefs.SetInt("autozoomEnabled", AutozoomEnabled.value ? 1 : 0);
    }

    public void OnTooltipMouseOver(GameObject _go)
    {
        // The text is chosen by the hovered object's name. The [0099FF]...[-] tags are NGUI colour
        // markup for the title line.
        switch (_go.name)
        {
            case "Pathfinding":
                Tooltip.ShowText("[0099FF]Enable Click to Move[-]\n" +
                "For those who prefer to point and click to move their character.\n\n" +
                "NOTE: When using this option, you should use the \"Target Highlighted Player/NPC\" action (Default: SPACE) to target Players/NPCs without running to them");
                break;
            case "Autoattack":
                Tooltip.ShowText("[0099FF]Enter Combat on Click[-]\n" +
                "Automatically enter combat when clicking on a hostile Player/NPC.\n\n" +
                "(Used to make the game play more like action RPG's like Diablo)");
                break;
            case "Autotarget":
                // A fresh action instance is created only to read its tooltip text.
                Tooltip.ShowText(new ToggleAutoTargetAction().TooltipString);
                break;
            default:
                break;
        }

    }

    public void OnTooltipMouseOut()
    {
        Tooltip.ShowText("");
    }

    void OnResetKeyMappingsClicked(GameObject _go)
    {
        // Resets each mapping and then refreshes its row label, so the list matches the bindings.
        foreach (var entry in KeyboardControlEntries)
        {
            entry.InputMapping.Reset();
            entry.ControlMapping.text = entry.InputMapping.KeyString;
        }
    }

    public void OnWASDSchemePressed()
    {
        // Acts only when the toggle has just turned on and the scheme actually changes; the
        // callback for a toggle turning off does nothing.
        if (WASDButton.value && InputController.Instance.CurControlScheme != InputController.MouseControlScheme.WASD)
        {
            InputController.Instance.CurControlScheme = InputController.MouseControlScheme.WASD;
            PlayerPrefs.SetString("mouseControlScheme", "WASD");

            WASDControlsRoot.SetActive(true);
            DefaultControlsRoot.SetActive(false);

            // if the keys are unset, initialize them to WASD here. If the user already has WASD controls set, don't overwrite
            InputController.KeyMapping forwardMapping = InputController.Instance.GetKeyMappingById("Forward");
            // Only movement keys left at code 0, which is KeyCode.None, receive W, S, A or D. Keys
            // the player has already bound are kept.
            if (forwardMapping != null && forwardMapping.KeyCode == 0)
            {
                forwardMapping.Remap(KeyCode.W);
            }
            InputController.KeyMapping backMapping = InputController.Instance.GetKeyMappingById("Back");
            if (backMapping != null && backMapping.KeyCode == 0)
            {
                backMapping.Remap(KeyCode.S);
            }
            InputController.KeyMapping leftMapping = InputController.Instance.GetKeyMappingById("Left");
            if (leftMapping != null && leftMapping.KeyCode == 0)
            {
                leftMapping.Remap(KeyCode.A);
            }
            InputController.KeyMapping rightMapping = InputController.Instance.GetKeyMappingById("Right");
            if (rightMapping != null && rightMapping.KeyCode == 0)
            {
                rightMapping.Remap(KeyCode.D);
            }

            // update all the mappings with the new key codes above
            foreach (var entry in KeyboardControlEntries)
            {
                entry.ControlMapping.text = entry.InputMapping.KeyString;
            }
        }
    }

    public void OnDefaultSchemePressed()
    {
        // Mirrors the WASD handler, but leaves all key bindings untouched.
        if (DefaultButton.value && InputController.Instance.CurControlScheme != InputController.MouseControlScheme.Default)
        {
            InputController.Instance.CurControlScheme = InputController.MouseControlScheme.Default;
            PlayerPrefs.SetString("mouseControlScheme", "Default");

            WASDControlsRoot.SetActive(false);
            DefaultControlsRoot.SetActive(true);
        }
    }

    public void OnPathfindingPressed()
    {
        // Turning pathfinding on shows the autoattack button and restores its stored checked
        // state. Turning it off first forces autoattack off in the toggle, the InputController and
        // PlayerPrefs, then hides the button.
        if (PathfindingButton.value)
        {
            AutoattackButton.gameObject.SetActive(true);
            if (PlayerPrefs.HasKey("autoattackEnabled") && PlayerPrefs.GetInt("autoattackEnabled") > 0)
            {
                AutoattackButton.value = true;
            }
        }
        else
        {
            if (AutoattackButton.value)
            {
                AutoattackButton.value = false;
                InputController.Instance.AutoattackEnabled = false;
                PlayerPrefs.SetInt("autoattackEnabled", 0);
            }
            AutoattackButton.gameObject.SetActive(false);
        }
        PlayerPrefs.SetInt("pathfindingEnabled", (PathfindingButton.value? 1 : 0));

        InputController.Instance.PathfindingEnabled = PathfindingButton.value;
    }

    public void OnAutoattackPressed()
    {
        PlayerPrefs.SetInt("autoattackEnabled", (AutoattackButton.value ? 1 : 0));

        InputController.Instance.AutoattackEnabled = AutoattackButton.value;
    }

    public void OnAutotargetPressed()
    {
        // The new action instance changes shared state, which Start reads back through
        // ToggleAutoTargetAction.IsActive.
        new ToggleAutoTargetAction().SetActive(AutotargetButton.value);
    }

    /// <summary>
    /// startKeyControlIndex is the first visible row, set from the scroll bar in Update, and twelve
    /// rows show at a time.
    /// </summary>
    private int startKeyControlIndex;
    private int numVisibleKeyControls = 12;
    private KeyboardControlEntryWidget[] KeyboardControlEntries;
    /// <summary>
    /// Hides rows before the window, places up to twelve rows from y = 0 downward in 24-unit steps,
    /// and hides the rest. For example, starting at 9 hides rows 0 to 8, puts rows 9 to 20 at y = 0
    /// through -264, and hides everything after. The length check covers lists shorter than the
    /// window.
    /// </summary>
    void UpdateControlList()
    {
        for (int i=0; i < startKeyControlIndex; i++)
        {
            KeyboardControlEntries[i].gameObject.SetActive(false);
        }

        float startY = 0;
        const float rowHeight = 24;
        for (int i=startKeyControlIndex; i < startKeyControlIndex+numVisibleKeyControls; i++)
        {
            if (KeyboardControlEntries.Length > i)
            {
                Component comp = KeyboardControlEntries [i];
                comp.gameObject.SetActive(true);
                comp.transform.localPosition = new Vector3(0, startY, 0);
                startY -= rowHeight;
            }
        }
        for (int i=startKeyControlIndex+numVisibleKeyControls; i < KeyboardControlEntries.Length; i++)
        {
            KeyboardControlEntries[i].gameObject.SetActive(false);
        }
    }
}

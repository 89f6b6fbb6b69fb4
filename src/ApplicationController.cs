/*
 * Persistent singleton that carries the client from login, through server selection and map
 * loading, to in-game region transfers. Start restores saved audio levels and reads command-line
 * switches. Update pumps the client message module each frame, forwards queued anticheat messages
 * and reacts to a failed connection during login. Login runs through ConnectToLogin or
 * ConnectToSteam; OnLoginSuccess then either selects the server given by --connect or hands off to
 * the UI callbacks. A successful selection closes the login connection and opens the gameplay
 * connection after a one-second delay. StartGame then enters the login region, loads a new map
 * through the LoadMap coroutine, or reports the same region as loaded. The shared state lives in
 * gameState, mapName, selectedServerAddress, serverSelected and the two message processors, and
 * ShutdownNetwork and ExitGame reset it.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using MessageCore;
using static ObjectPreviewer;
using CoreUtil.ShardEngineMath;
using Client.Commerce;
using FMODUnity;
using EasyAntiCheat.Client.Hydra;
using HighlightingSystem;
using EZCameraShake;
using UnityEngine.PostProcessing;

using UnityEngine;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Other code reaches the one live controller through Instance; Awake enforces that and keeps it
/// alive across every scene load this class triggers.
/// </summary>
public class ApplicationController : GameObjectSingleton<ApplicationController>
{
    #region Constants
    public static readonly string c_clientVersion = "1.4.1.0";
    #endregion


    #region Structs and Enums
    /// <summary>
    /// One character row, delivered inside the list that CharListFunc receives.
    /// </summary>
    public class CharListEntry
    {
        public string CharacterName;
        public string ImmortalType;
        public ObjectAppearance Appearance;
    }

    public class PlayerTemplateEntry
    {
        public string TemplateId;
        public string DisplayName;
    }

    /// <summary>
    /// One server row for the server list UI, handed over as a list through ServerListUpdateFunc.
    /// </summary>
    public class ServerListEntry
    {
        public string AddressStr;
        public string ServerName;
        public string ServerDescription;
        public bool WhitelistRequired;
        public string ModName;
        public string CurMaps;
        public bool IsOfficial;
        /// <summary>
        /// Starts at int.MaxValue, so a server that has not been pinged yet reads as the worst
        /// possible ping.
        /// </summary>
        public int Ping = int.MaxValue;
        /// <summary>
        /// DateTime.MinValue is earlier than any real time, so any comparison with the current time
        /// treats the next ping as already due.
        /// </summary>
        public DateTime NextPing = DateTime.MinValue;
        public int CurPlayers;
        public int MaxPlayers;
        public Ping PingObj;
        public ServerEntryWidget EntryWidget;
    }

    /// <summary>
    /// Login is the start state and the state ExitGame returns to; LoadMap moves through Loading to
    /// Game; HandleEnterLoginRegion jumps straight from Login to Game.
    /// </summary>
    public enum GameState {
        Login,
        Loading,
        Game
    }

    /// <summary>
    /// Set by TransferRegion and cleared once LoadMap finishes or StartGame stays in the same
    /// region, so a non-null value means a transfer is still in progress.
    /// </summary>
    public class TransferInfo
    {
        public string RegionAddress;
        public string WorldName;
    }

    /// <summary>
    /// Callback signatures that UI screens register through the properties below; the controller
    /// invokes them as login and store events arrive.
    /// </summary>
    public delegate void CharListFunc(List<CharListEntry> _charList, List<PlayerTemplateEntry> _startingTemplates, string _availableImmortalType, int _charSlotsAllowed, int _charSlotsLocked);
    public delegate void ConnectFailedFunc(string _reason, string _errorCode);
    public delegate void ConnectSuccessFunc(string _userId, string _newsMessage);
    public delegate void CreateOrLinkAccountFailureFunc(string _reason);
    public delegate void CreateOrLinkAccountFunc();
    public delegate void InGameStoreRequestResult(CommerceRequestTypes.CommerceRequestType _cmd, string _uuid, string _jsonResult);
    public delegate void LoginQueueUpdateFunc(int _position, int _queueSize);
    public delegate void LoginWaitFunc(string _loginWaitMsg);
    public delegate void ServerListUpdateFunc(List<ServerListEntry> serverEntries);
    #endregion


    #region Variables
    public string SteamAuthToken = "";

    /// <summary>
    /// One message system is shared by the login processor, the gameplay processor and the client
    /// module; processors are shut down by their names, "ClientToLogin" and "ClientToGameplay".
    /// </summary>
    private MessageSystem messageSystem = new MessageSystem();
    /// <summary>
    /// Created by ConnectToLogin or StartMultiplayer and nulled by ShutdownNetwork; Update pumps it
    /// only while it is non-null.
    /// </summary>
    private ClientModule clientModule;
    /// <summary>
    /// Gameplay server connection; null means no gameplay connection is open.
    /// </summary>
    private RemoteMessageProcessor tcpMessageClient;
    /// <summary>
    /// Login server connection; CreateAccount and LinkAccount refuse to send while it is null.
    /// </summary>
    private RemoteMessageProcessor loginMessageClient;
    private GameState gameState = GameState.Login;

    private string charName = "Bob";
    private string accessLevel = "Mortal";
    /// <summary>
    /// Empty means no map is loaded; SwitchToLoadingScene and ExitGame clear it, and StartGame
    /// compares against it to decide whether a load is needed.
    /// </summary>
    private string mapName = "";    // Current world we're on
    private bool editMode;
    private string username = "";
    private string password = "";
    private string authcode = "";
    private string userId = "";

    // Persist this between login state instances:
    internal static string c_loginServer = "login.game.example";
    internal static int c_loginPort = 4004;
    private bool isCustomMap = false;
    /// <summary>
    /// True once the server accepted the selection; ShouldHaveLoginConnection reports its inverse,
    /// and ExitGame resets it.
    /// </summary>
    private bool serverSelected = false;
    /// <summary>
    /// Filled from the --connect argument or by SendServerSelected; when non-null, OnLoginSuccess
    /// selects this server directly instead of showing the server list.
    /// </summary>
    private string selectedServerAddress;
    /// <summary>
    /// Cached screen width, height and fullscreen flag; Awake seeds the size and Update refreshes
    /// all three when any of them changes.
    /// </summary>
    private int lastWidth = 0;
    private int lastHeight = 0;
    private bool lastFullScreen = false;
    /// <summary>
    /// Set by the -stream switch; keeps the normal frame rate while the window is unfocused.
    /// </summary>
    private bool streamerMode = false;
    /// <summary>
    /// True only while the FreezeScreen overlay is on screen.
    /// </summary>
    private bool isScreenFrozen = false;

    /// <summary>
    /// Gathered by LoadMap after the map scene is loaded; stays null until the first map load, and
    /// the streamer helpers treat null as no streamers.
    /// </summary>
    private Streamer[] streamers;
    /// <summary>
    /// Created by StartGame from the first mod bundle list it receives; ExitGame unloads it and
    /// sets it to null when returning to login.
    /// </summary>
    private CustomBundleLibrary customBundleLibrary;

    /// <summary>
    /// Set when a scene teardown starts (SwitchToLoadingScene, ExitGame) and cleared when LoadMap
    /// begins building the next map.
    /// </summary>
    public static bool IsExitingScene = false;

    /// <summary>
    /// Default event paths that the PlayOn sound helpers use when a caller passes no path of its
    /// own.
    /// </summary>
    public string FMODButtonHoverPath;
    public string FMODButtonClickPath;
    public string FMODButtonClosePath;
    #endregion

    #region Properties
    public CharListFunc CharListCallback { get; set; }
    public ConnectFailedFunc ConnectFailedCallback { get; set; }
    public ConnectSuccessFunc ConnectSuccessCallback { get; set; }
    public CreateOrLinkAccountFunc CreateOrLinkAccountCallback { get; set; }
    public CreateOrLinkAccountFailureFunc CreateOrLinkAccountFailureCallback { get; set; }
    public LoginQueueUpdateFunc LoginQueueUpdateCallback { get; set; }
    public LoginWaitFunc LoginWaitCallback { get; set; }
    public InGameStoreRequestResult InGameStoreRequestResultCallback { get; set; }

    /// <summary>
    /// Unlike the callbacks above, this is a plain field rather than a property.
    /// </summary>
    public ServerListUpdateFunc ServerListUpdateCallback;
    public string CharName
    {
        set { charName = value; }
        get { return charName; }
    }

    public GameState CurGameState
    {
        get { return gameState; }
        set { gameState = value; }
    }

    public string AccessLevel
    {
        set { accessLevel = value; }
        get { return accessLevel; }
    }

    public bool EditMode
    {
        set { editMode = value; }
        get { return editMode; }
    }

    public string Username
    {
        set { username = value; }
        get { return username; }
    }

    public string Password
    {
        set { password = value; }
        get { return password; }
    }

    public string AuthCode
    {
        set { authcode = value; }
        get { return authcode; }
    }

    public string UserId
    {
        set { userId = value; }
        get { return userId; }
    }

    public ClientModule ClientModule
    {
        get { return clientModule; }
    }

    public LocalPlayer Player;
    public InputController InputController;
    public GameUI        GameUI;
    public bool         GameLaunched;
    public bool         EulaAccepted;
    [HideInInspector]
    public Camera       GameCamera;
    /// <summary>
    /// A login connection is expected only until a server has been selected.
    /// </summary>
    public bool ShouldHaveLoginConnection
    {
        get { return !serverSelected; }
    }

    public string MapName
    {
        get { return mapName; }
    }

    public TransferInfo RegionTransferInfo;

    public CustomBundleLibrary CustomBundleLibrary
    {
        get { return customBundleLibrary; }
    }

    /// <summary>
    /// Returns null when no library exists or no bundle is keyed by the current map name, for
    /// example for a map that ships in the build.
    /// </summary>
    public ModBundleData CurMapBundle
    {
        get
        {
            if (customBundleLibrary == null || !customBundleLibrary.Bundles.ContainsKey(mapName))
                return null;
            return customBundleLibrary.Bundles[mapName];
        }
    }

    public bool IsScreenFrozen
    {
        get { return isScreenFrozen; }
    }

    /// <summary>
    /// True while a server address is pending, either from the command line or from a selection.
    /// </summary>
    public bool IsAutoConnect
    {
        get { return selectedServerAddress != null; }
    }
    #endregion
    //-----------------------------------------------------------------------
    void Awake()
    {        

        // Destroy(this) removes only this duplicate component; its GameObject stays in the scene.
        if (HasInstance())
        {
            GameObject.Destroy(this);
        }
        else
        {
            Instance = this;
            // Keeps the controller across the single-mode scene loads done by SwitchToLoadingScene
            // and ExitGame.
            GameObject.DontDestroyOnLoad(gameObject);
        }

        // Initialize dimensions so we can know if it changes:
        lastWidth = Screen.width;
        lastHeight = Screen.height;
    }
    //-------------------------------------------------------------------
    void Start()
    {      
        // Routes localization loading through LoadCustomLocalizationFile, so a loose CSV next to
        // the game data can override the built-in table.
        Localization.loadFunction = LoadCustomLocalizationFile;
        // A per-install GUID serves as userId until login; OnLoginSuccess replaces it with the
        // server's id, and GetCharacterPersistentDataPath builds folders from it.
        if (PlayerPrefs.HasKey("autoUserId"))
            userId = PlayerPrefs.GetString("autoUserId");
        else
        {
            userId = Guid.NewGuid().ToString();
            PlayerPrefs.SetString("autoUserId", userId);
        }
        //Load volume settings
        if (PlayerPrefs.HasKey("masterEnabled"))
        {
            // A level is applied only when the matching Enabled key exists; if that key exists but
            // no level was saved, the default shown here is used instead.
            float masterVol = 1.0f;
            if (PlayerPrefs.HasKey("masterVolume"))
                masterVol = PlayerPrefs.GetFloat("masterVolume");
            FMOD.Studio.VCA Master = RuntimeManager.GetVCA("vca:/MASTER");
            Master.setVolume(masterVol);
        }
        if (PlayerPrefs.HasKey("musicEnabled"))
        {
            // Music defaults to 0.5 and is stored under "musicVolume2", the same key and default
            // that LoadSettings uses.
            float musicVol = 0.5f;
            if (PlayerPrefs.HasKey("musicVolume2"))
                musicVol = PlayerPrefs.GetFloat("musicVolume2");
            FMOD.Studio.VCA Music = RuntimeManager.GetVCA("vca:/MUSIC");
            Music.setVolume(musicVol);
        }
        if (PlayerPrefs.HasKey("ambienceEnabled"))
        {
            float ambVol = 1.0f;
            if (PlayerPrefs.HasKey("ambienceVolume"))
                ambVol = PlayerPrefs.GetFloat("ambienceVolume");
            FMOD.Studio.VCA Amb = RuntimeManager.GetVCA("vca:/AMBIENCE");
            Amb.setVolume(ambVol);
        }


        // Load URL-requested command:
        string[] cmdLine = Environment.GetCommandLineArgs();
        // Arguments starting with "--" or "-" name a pending command, and the next plain argument
        // becomes its value. Only "connect" uses a value, and "-stream" is consumed at once. For
        // example, "--connect host:7000" sets selectedServerAddress to "host:7000". A leading
        // executable path is skipped because no command is pending yet.
        string curCommand = null;

        foreach (string arg in cmdLine)
        {
            Debug.Log("cmdLine " + arg);
            if (arg.StartsWith("--"))
            {
                curCommand = arg.Substring(2);
                Debug.Log("command " + curCommand);
            }
            else if (arg.StartsWith("-"))
            {
                curCommand = arg.Substring(1);
                if (curCommand == "stream")
                {
                    streamerMode = true;
                    curCommand = null; // no more
                }
            }
            else if (curCommand != null)
            {
                string curArg = arg;
                Debug.Log("command2 " + curCommand + " " + curArg);
                // Handle curCommand with a curArg
                if (curCommand == "connect") {
                    selectedServerAddress = curArg;
                }
                // Reset:
                curCommand = null;
            }
        }

        // Label text is sent through GameUI.ProcessLabelText from here on.
        UILabel.ProcessTextExternal = GameUI.ProcessLabelText;

        //anticheat
        if (!Runtime.Initialized)
        {
            // The Initialized guard ensures the anticheat runtime is set up once, with this
            // controller's three handlers receiving its events.
            Debug.Log("Initializing EAC");
            Runtime.Initialize(OnStateChanged, OnLoadCompleted, OnLoadProgress);
        }
    }


    //-------------------------------------------------------------------
    #region EAC Callback Functions
    void OnStateChanged(object sender, EasyAntiCheat.Client.StateChangedEventArgs eventArgs)
    {

        switch (eventArgs.Type)
        {
            // Any reported violation ends the application immediately; every other state change is
            // only logged.
            case EasyAntiCheat.Client.StateChangeType.Violation:
                Debug.Log("Game Client Violation: " + eventArgs.Message);
                Application.Quit();
                break;
            default:
                Debug.Log(string.Format("Unhandled game callback :: {0} {1}", eventArgs.Type, eventArgs.Message));
                break;
        }

    }

    void OnLoadCompleted(object sender, EasyAntiCheat.Client.LoadCompletedEventArgs eventArgs)
    {
        switch (eventArgs.Status)
        {
            case EasyAntiCheat.Client.LoadResult.Success:
                Debug.Log("EAC OnLoadCompleted: " + eventArgs.Message);
                break;
            default:
                Debug.Log("EAC OnLoadCompleted: ERROR: " + eventArgs.Message);
                break;
        }
    }

    void OnLoadProgress(object sender, EasyAntiCheat.Client.LoadProgressEventArgs eventArgs) 
    {
        Debug.Log(string.Format("EAC OnLoadProgress: {0}%", eventArgs.Progress));
    }

    #endregion

    //----------------------------------------------------------------------- 
    void OnApplicationFocus(bool focusStatus)
    {
        // Frame-rate throttling applies only to the Windows standalone player; other platforms
        // keep their current setting.
        if(Application.platform != RuntimePlatform.WindowsPlayer)
        {
            return;
        }

        string curSceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

        // In-game
        if (focusStatus || streamerMode || curSceneName.Contains("Loading") || curSceneName.Contains("Login"))
        {
            // Scenes are matched by substring: Login scenes run at 30 fps, Loading scenes and
            // focused play use FPSLock (default 60), and unfocused play drops to 5 fps unless
            // streamer mode is on.
            if (curSceneName.Contains("Login"))
            {
                Application.targetFrameRate = 30;
            }
            else
            {
                if (PlayerPrefs.HasKey("FPSLock"))
                {
                    Application.targetFrameRate = PlayerPrefs.GetInt("FPSLock");
                }
                else
                {
                    Application.targetFrameRate = 60;
                }
            }
        }
        // Alt-tabbed
        else
        {
            Application.targetFrameRate = 5;
        }
    }
    //-----------------------------------------------------------------------
    IEnumerator ResetCameras()
    {
        // Deactivates every camera and terrain, waits one frame, then reactivates them; cameras
        // are null-checked because one may be destroyed during that frame.
        List<Camera> cameras = new List<Camera>();
        foreach(Camera c in FindObjectsOfType<Camera>())
        {
            cameras.Add(c);
            c.gameObject.SetActive(false);
        }

        List<Terrain> terrains = new List<Terrain>();
        foreach(Terrain t in FindObjectsOfType<Terrain>())
        {
            terrains.Add(t);
            t.gameObject.SetActive(false);
        }

        yield return new WaitForEndOfFrame();

        foreach(Camera c in cameras)
            if(c != null)
                c.gameObject.SetActive(true);
        
        foreach(Terrain t in terrains)
            t.gameObject.SetActive(true);
    }
    //-----------------------------------------------------------------------
    public IEnumerator StartEditMode()
    {
        // Polls every frame until both the RTS camera and the local player exist, since the
        // toggles below act on them.
        while(RtsCamera.Instance == null || GameObjectSingleton<ApplicationController>.Instance.Player == null)
            yield return new WaitForEndOfFrame();

        // Setting the static flags first means each Execute below starts from the same state on
        // every entry into edit mode.
        ToggleGodView.IsOn = false;
        ToggleHidePlayer.IsHidden = false;

        new ToggleGodView().Execute();
        new ToggleHidePlayer().Execute();
        new ToggleShowNoDraws().Execute();
        // Swaps the normal HUD for the edit-mode HUD.
        this.GameUI.EditModeHUDParent.SetActive(true);
        this.GameUI.HUDParent.SetActive(false);
    }

    //------------------------------------------------------------------- 
    void Update()
    {

        // Only during Login does a failed gameplay connection raise the failure callback;
        // ShutdownNetwork then nulls tcpMessageClient, so the callback fires once.
        if((gameState == GameState.Login) && tcpMessageClient != null) {
            if(tcpMessageClient.CurConnectionState == RemoteMessageProcessor.ConnectionState.ConnectFailed) {
                if(ConnectFailedCallback != null) 
                {
                    ConnectFailedCallback("Network error", "NetworkError");
                }
                ShutdownNetwork();
            }
        }

        // Incoming messages are held while timeScale is 0, which pauses network processing
        // together with game time.
        if(clientModule != null && UnityEngine.Time.timeScale > 0) {
            clientModule.ProcessMessages();
        }

        // Only the cached screen values are refreshed here.
        if(Screen.width != lastWidth || Screen.height != lastHeight || Screen.fullScreen != lastFullScreen) {
            lastWidth = Screen.width;
            lastHeight = Screen.height;
            lastFullScreen = Screen.fullScreen;
        }

        byte[] data;
        int dataSize;
        // Drains the whole anticheat outbound queue each frame, sending each message through the
        // client module.
        while(Runtime.PopNetworkMessage(out data, out dataSize)) {
            ClientModule.SendOutboundEACMessage(data, dataSize);
        }

        Runtime.PollStatus();
    }

    //-------------------------------------------------------------------    
    public void StartSinglePlayer(bool _forceNew, string _mapName)
    {
    }
    //-------------------------------------------------------------------
    public void SendServerSelected(string _connectStr)
    {
        // The address is kept so OnServerSelectResponse knows where to connect once the server
        // answers.
        clientModule.SendServerSelected(_connectStr);
        selectedServerAddress = _connectStr;
    }
    //-------------------------------------------------------------------    
    public void OnServerSelectResponse(bool _success, string _reason)
    {
        // On success, the queue display is reset to 0 of 0 and the gameplay connection is opened
        // after the delay in DelayedStartMultiplayer.
        if(_success) {
            serverSelected = true;
            LoginQueueUpdateCallback(0, 0);
            StartCoroutine(DelayedStartMultiplayer(selectedServerAddress));
        }
        else {
            if(ConnectFailedCallback != null) {
                ConnectFailedCallback(_reason, "ServerSelect");
            }
            // On failure, the UI gets the reason with the "ServerSelect" code and all connections
            // are closed.
            ShutdownNetwork();
        }
    }
    //-------------------------------------------------------------------     
    public IEnumerator DelayedStartMultiplayer(string _connectStr)
    {
        // Used both after server selection and after a region transfer: waits one second, closes
        // any login connection, then connects to the gameplay server.
        yield return new WaitForSeconds(1);

        if (loginMessageClient != null) {
            messageSystem.ShutdownMessageProcessor("ClientToLogin");
            loginMessageClient = null;
        }

        StartMultiplayer(_connectStr);
    }
    //-------------------------------------------------------------------     
    public void StartMultiplayer(string _connectStr)
    {
        Debug.Log(DateTime.UtcNow.ToString("MM/dd HH:mm:ss tt") + " [ApplicationController::LaunchMultiplayer] connectStr: " + _connectStr);
        // Reuses the module created for login when one exists; otherwise a new one is created and
        // registered.
        if (clientModule == null) {
            clientModule = new ClientModule(messageSystem);
            messageSystem.RegisterModule(clientModule);
        }

        // Connect to server:
        string[] tokens = _connectStr.Split(':');
        // The connect string is split as "ip:port". For example, "host:7000" gives ip "host" and
        // port 7000. A string with no colon makes tokens[1] throw, and a port that is not a number
        // makes int.Parse throw.
        string ip = tokens[0];
        int port = int.Parse(tokens[1]);
        // Opens the gameplay connection under the name that ShutdownNetwork and TransferRegion
        // later close.
        tcpMessageClient = RemoteMessageProcessor.InstantiateClient(messageSystem, "ClientToGameplay", ip, port);
    }
    //-------------------------------------------------------------------     
    private IEnumerator LoadMap(string _loadingText)
    {
        // Cleared so the camera is discovered again in the new scene.
        GameCamera = null;

        IsExitingScene = false;
        gameState = GameState.Loading;
        // A map that is not in the build's scene list is treated as custom and must come from a
        // loaded asset bundle.
        bool isCustomMap = !Application.CanStreamedLevelBeLoaded(mapName);

        if (CustomBundleLibrary != null)
        {
            // Bundle loading runs as its own coroutine; this loop polls it every 0.1 s to update
            // the progress bar and the name of the bundle being loaded.
            StartCoroutine(CustomBundleLibrary.LoadCustomBundles());

            while (!CustomBundleLibrary.IsDone)
            {
                LoadingUI.LoadingProgress = CustomBundleLibrary.CurBundleProgress;
                LoadingUI.LoadingText = "Loading Custom Assets (" + CustomBundleLibrary.CurLoadingBundle + ")";
                yield return new WaitForSeconds(0.1f);
            }

            LoadingUI.HideLoadingBar();
            yield return new WaitForSeconds(0.1f);

            // Any bundle that reports a load error aborts the map load, and the dialog names the
            // first failing bundle.
            var errorBundle = CustomBundleLibrary.Bundles.Values.Where(item => (item.ModLoadError != null));
            if (errorBundle.Count() > 0)
            {
                LoadingUI.Instance.ShowDialog("Error", "There was an error loading custom assets required for this server. (" + errorBundle.First().ModBundleName + " , " + errorBundle.First().ModLoadError+ ")", "CustomAssets", "OnErrorConfirm");
                yield break;
            }
        }

        LoadingUI.LoadingText = _loadingText;
        LoadingUI.LoadingProgress = 0.0f;

        // For built-in maps the scene is loaded by its name; custom maps replace this with a path
        // from their bundle.
        string scenePath = mapName;
        if (isCustomMap)
        {
            if (customBundleLibrary.Bundles.ContainsKey(mapName))
            {
                // Picks the first scene whose file name contains the map name. For example,
                // mapName "Forest" matches ".../Forest_Main.unity". If no path matches, scenePath
                // remains the bare map name.
                string[] allScenesPaths = customBundleLibrary.Bundles[mapName].LoadedBundle.GetAllScenePaths();
                if (allScenesPaths.Length == 0)
                {
                    LoadingUI.Instance.ShowDialog("Error",
                                                  "Custom asset bundle containing the world specified by the server does not contain any scenes. (" + mapName + ")",
                                                  "CustomAsset2",
                                                  "OnErrorConfirm");
                    yield break;
                }

                for (int i = 0; i < allScenesPaths.Length; ++i)
                {
                    if (Path.GetFileNameWithoutExtension(allScenesPaths[i]).Contains(mapName))
                    {
                        scenePath = allScenesPaths[i];
                        break;
                    }
                }
            }
            else
            {
                LoadingUI.Instance.ShowDialog("Error", 
                                              "No custom asset bundle was loaded containing the world specified by the server. (" + mapName + ")",
                                              "CustomAsset3",
                                              "OnErrorConfirm");
                yield break;
            }
        }
        else if (!Application.CanStreamedLevelBeLoaded(mapName))
        {
            LoadingUI.Instance.ShowDialog("Error", 
                                          "There was an error loading the world specified by this server. (" + mapName + ")",
                                          "CustomAsset4",
                                          "OnErrorConfirm");
            yield break;
        }

        // Loaded additively, so objects kept with DontDestroyOnLoad and the already open Loading
        // scene stay while the map streams in.
        AsyncOperation async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(scenePath, UnityEngine.SceneManagement.LoadSceneMode.Additive);
             
        bool isDone = false;      
        // Waits for the load to finish; when a GameUI already exists, for example from an earlier
        // map, the loop does not run at all.
        while (!isDone && GameUI == null)
        {
            // Progress is capped at 0.9 during the load; the rest of the bar covers the setup
            // below.
            LoadingUI.LoadingProgress = Mathf.Min(0.9f, async.progress);
            try
            {
                isDone = async.isDone;
            } 
            catch (Exception)
            {
                LoadingUI.Instance.ShowDialog("Error", 
                                              "There was an error loading the world specified by this server. Try again. (" + mapName + ")" ,
                                              "WorldLoad",
                                              "OnErrorConfirm");
                yield break;
            }
            yield return null;
        }
        LoadingUI.LoadingProgress = 0.9f;

        // Custom scenes are looked up by bundle path and built-in scenes by name, matching what
        // scenePath holds in each case.
        var mapScene = isCustomMap ? UnityEngine.SceneManagement.SceneManager.GetSceneByPath(scenePath) : UnityEngine.SceneManagement.SceneManager.GetSceneByName(scenePath);
        // Making the map scene active means the objects created below land in it rather than in
        // the Loading scene.
        UnityEngine.SceneManagement.SceneManager.SetActiveScene(mapScene);

        // MapData is guaranteed to exist because the object manager and GameUI below are parented
        // to it.
        MapData curMapData = GameObject.FindObjectOfType<MapData>();
        if (curMapData == null)
        {
            curMapData = new GameObject {name = "MapData"}.AddComponent<MapData>();
        }
        
        // Camera setup runs only when the map has no InputController yet, that is, when the camera
        // prefab is not already present.
        if (FindObjectOfType<InputController>() == null)
        {
            GameObject gameCam = (GameObject)Instantiate(Resources.Load("Prefabs/CameraPrefab"));
            gameCam.name = "CameraPrefab";
            // Among objects tagged MainCamera, one without a parent is the scene's own camera and
            // one under "CameraPosition" is the prefab's positioning camera. The scene camera
            // takes the positioning camera's place, pose, highlight settings and audio listener,
            // and then the positioning camera is removed.
            GameObject[] defaultCharacterCamera = GameObject.FindGameObjectsWithTag("MainCamera");
            if (defaultCharacterCamera.Length > 0)
            {
                GameObject cameraMain = null;
                GameObject cameraPos = null;
                foreach (GameObject g in defaultCharacterCamera)
                {
                    if (g.transform.parent == null) 
                        cameraMain = g;
                    else if ( g.transform.parent.name == "CameraPosition")
                        cameraPos = g;
                }
                if (cameraMain != null && cameraPos != cameraMain)
                {
                    cameraMain.transform.parent = cameraPos.transform.parent;
                    cameraMain.transform.position = cameraPos.transform.position;
                    cameraMain.transform.rotation = cameraPos.transform.rotation;
                    if ((cameraMain.GetComponent<HighlightingRenderer>()) == null)
                    {
                        // Blur and downsample settings are copied from the positioning camera's
                        // highlighter so the new highlighter looks the same.
                        HighlightingRenderer newCompDoitTime = cameraMain.AddComponent<HighlightingRenderer>();
                        HighlightingRenderer oldrender = cameraPos.GetComponent<HighlightingRenderer>();
                        if(oldrender != null)
                        {
                            newCompDoitTime.downsampleFactor = oldrender.downsampleFactor;
                            newCompDoitTime.iterations = oldrender.iterations;
                            newCompDoitTime.blurMinSpread = oldrender.blurMinSpread;
                            newCompDoitTime.blurSpread = oldrender.blurSpread;
                            newCompDoitTime.blurIntensity = oldrender.blurIntensity;
                        }
                        
                    }

                    // Moving the listener keeps 3D audio attached to the camera that survives.
                    Transform oldFMODListener = cameraPos.transform.Find("FMODListener");
                    if(oldFMODListener != null) {
                        oldFMODListener.parent = cameraMain.transform;
                    }

                    if (cameraMain.GetComponent<CameraShaker>() == null)
                    {
                        CameraShaker shaker = cameraMain.AddComponent<CameraShaker>();
                        // Default shake influence: small positional movement (0.15 per axis) with
                        // full rotational movement (1 per axis).
                        shaker.DefaultPosInfluence = new Vector3(0.15f, 0.15f, 0.15f);
                        shaker.DefaultRotInfluence = new Vector3(1f, 1f, 1f); ;
                    }

                    // Deactivation takes effect at once, while Destroy is deferred to the end of
                    // the frame, so the positioning camera stops rendering straight away.
                    cameraPos.SetActive(false);
                    GameObject.Destroy(cameraPos);

                    // Store camera scripts here from camera anchor for persisntince:
                    FlyCamera oldCamScript = gameCam.GetComponentInChildren<FlyCamera>();
                    // The map camera's post-processing profile, fog colour and mode, and water
                    // camera component are carried onto the fly camera; fog is copied only if the
                    // fly camera already has a GlobalFog.
                    if (oldCamScript != null)
                    {
                        PostProcessingBehaviour camBehavior = cameraMain.GetComponent<PostProcessingBehaviour>();
                        if (camBehavior != null)
                        {
                            PostProcessingBehaviour flyCamBehavior = oldCamScript.gameObject.GetComponent<PostProcessingBehaviour>();
                            if (flyCamBehavior == null)
                                flyCamBehavior = oldCamScript.gameObject.AddComponent<PostProcessingBehaviour>();

                            flyCamBehavior.profile = camBehavior.profile;
                        }

                        GlobalFog oldFog = cameraMain.GetComponent<GlobalFog>();
                        if (oldFog != null)
                        {
                            GlobalFog newFog = oldCamScript.GetComponent<GlobalFog>();

                            if (newFog != null)
                            {
                                newFog.globalFogColor = oldFog.globalFogColor;
                                newFog.fogMode = oldFog.fogMode;
                            }
                        }

                        if(cameraMain.GetComponent<AQUAS_Camera>())
                        {
                            if(oldCamScript.gameObject.GetComponent<AQUAS_Camera>() == null)
                                oldCamScript.gameObject.AddComponent<AQUAS_Camera>();
                        }
                    }
                    // Records the camera that LoadSettings and other code use as the game camera.
                    GameCamera = cameraMain.GetComponent<Camera>();
                }
            }
        }        

        // The object manager is created only if the map does not provide one, and it is parented
        // under MapData.
        if (FindObjectOfType<ClientObjectManager>() == null)
        {
            GameObject com = (GameObject)Instantiate(Resources.Load("Prefabs/ClientObjectManager"));
            com.name = "ClientObjectManager";
            com.transform.parent = curMapData.transform;
        }

        if(GameUI == null)
        {
            GameObject gameUI = (GameObject)Instantiate(Resources.Load("Prefabs/UI/GameUI"));
            gameUI.name = "GameUI";
            gameUI.transform.parent = curMapData.transform;
            GameUI = gameUI.GetComponent<GameUI>();
        }

        // Every terrain is moved to the "Terrain" layer and given a MapDataTerrain component if it
        // lacks one.
        foreach (Terrain terrain in FindObjectsOfType<Terrain>())
        {
            terrain.gameObject.layer = LayerMask.NameToLayer("Terrain");

            if (terrain.gameObject.GetComponent<MapDataTerrain>() == null)
                terrain.gameObject.AddComponent<MapDataTerrain>();
        }
                
        // Marks the load as finished and clears RegionTransferInfo, which ends any transfer in
        // progress.
        GameLaunched = true;
        gameState = GameState.Game;
        RegionTransferInfo = null;

        // Streamers start inactive and only begin loading once SetStreamerFocus gives them a
        // target; each reports unloaded cells to OnSceneUnloaded.
        streamers = GameObject.FindObjectsOfType<Streamer>();
        foreach(Streamer s in streamers) {
            s.streamerActive = false;
            s.OnSceneUnloaded = OnSceneUnloaded;
        }

        // The scene's DynamicObjects root is hidden on load.
        GameObject dynamicObjs = GameObject.Find("DynamicObjects");
        if(dynamicObjs != null) {
            dynamicObjs.SetActive(false);
        }
        
        InputController = FindObjectOfType(typeof(InputController)) as InputController;

        // Fallback when the camera swap above did not run: the prefab's own main camera becomes
        // the game camera.
        if ( GameCamera == null )
        {
            GameObject positioningCam = GameObject.Find("/CameraPrefab/CameraPosition/Main Camera");
            if (positioningCam && positioningCam.GetComponent<Camera>() != null)
            {
                GameCamera = positioningCam.GetComponent<Camera>();
            }
        }

        // Settings are applied only now, because LoadSettings reads GameCamera, GameUI and the
        // InputController created above.
        LoadSettings();
        // Tells the server the client has finished loading.
        ClientModule.SendGameLoaded();
        if(editMode)
            StartCoroutine(StartEditMode());

        Debug.Log("Loading complete");
    }

    public void OnSceneUnloaded(SceneCollection _sc, int _posX, int _posY, int _posZ)
    {
        // Converts a streamer cell index into world bounds. For example, with xSize 256 and zSize
        // 256, cell (2, y, 3) covers x 512 to 768 and z 768 to 1024. The Y index is not used.
        AARect2 aaBounds = new AARect2(_posX * _sc.xSize, _posZ * _sc.zSize, _sc.xSize, _sc.zSize);
        ClientObjectManager.Instance.CollisionPathMap.RemoveAllPermanentEntries(aaBounds);
    }

    /// <summary>
    /// Points every streamer at the given transform and activates it; this does nothing before
    /// LoadMap has collected the streamers.
    /// </summary>
    public void SetStreamerFocus(Transform _focus)
    {
        if(streamers != null) {
            foreach(Streamer s in streamers) {
                s.player = _focus;
                s.streamerActive = true;
            }
        }
    }

    public int CountActiveStreamers()
    {
        if(streamers != null) {
            // Counts the streamers that SetStreamerFocus has activated.
            return streamers.Count((item) => { return item.streamerActive; });
        }

        return 0;
    }

    public int CountLoadingStreamers()
    {
        if(streamers != null) {
            // Inactive streamers also count as loading, so before SetStreamerFocus every streamer
            // is counted and FreezeScreen keeps waiting.
            return streamers.Count((item) => { return (!item.streamerActive || item.IsLoading); });
        }

        return 0;
    }

    public bool IsStreamedMap()
    {
        if(streamers == null) {
            return false;
        }

        return streamers.Length > 0;
    }

    public IEnumerator FreezeScreen()
    {
        // Waiting for the end of the frame ensures ReadPixels copies a fully rendered frame.
        yield return new WaitForEndOfFrame();

        // Old hack for faded loading into new maps
        Texture2D tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        // Captures the whole screen into a texture without mipmaps, used as a still image over the
        // transition.
        tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        tex.Apply();

        GameObject gameUICamera = ((Transform)GameUI.transform.Find("Camera")).gameObject;
        GameObject textureGameObj = NGUITools.AddChild(gameUICamera, GameUI.FrozenScreenTexturePrefab);
        textureGameObj.name = "FrozenScreenTexture";
        // The overlay is placed at z -100 relative to the UI camera.
        textureGameObj.transform.localPosition = new Vector3(0, 0, -100f);
        UITexture frozenScreenTexture = textureGameObj.GetComponent<UITexture>();
        // The overlay is sized in UI units. For example, a width of 1920 with UIScale 0.5 gives
        // 960.
        frozenScreenTexture.width = (int)(Screen.width * GameUI.UIScale);
        frozenScreenTexture.height = (int)(Screen.height * GameUI.UIScale);
        frozenScreenTexture.mainTexture = tex;
        isScreenFrozen = true;

        // The overlay stays for at least 0.2 s.
        yield return new WaitForSeconds(0.2f);

        // The overlay stays until the transfer flag clears and no streamer is still loading;
        // OnTransferFailed also clears the flag.
        while(clientModule.IsTransferring || CountLoadingStreamers() > 0) {
            yield return new WaitForEndOfFrame();
        }

        GameObject.Destroy(textureGameObj);
        isScreenFrozen = false;
    }
    
    public void HandleEnterLoginRegion()
    {
        // Entering the login region is accepted only from the Login state; in any other state it
        // throws.
        if(gameState != GameState.Login)
        {
            throw new Exception("Going back to login map is not yet supported!");
        }

        FindObjectOfType<LoginUI>().Hide();

        gameState = GameState.Game;

        // The login region gets a GameUI without a MapData parent, with its fixed UI disabled, no
        // chat window and flexible scaling.
        GameObject gameUI = (GameObject)Instantiate(Resources.Load("Prefabs/UI/GameUI"));
        gameUI.name = "GameUI";
        GameUI = gameUI.GetComponent<GameUI>();
        GameUI.DisableFixedUI();
        this.GameUI.ChatWindow = null;

        gameUI.GetComponent<UIRoot>().scalingStyle = UIRoot.Scaling.Flexible;

        GameObject com = (GameObject)Instantiate(Resources.Load("Prefabs/ClientObjectManager"));
        com.name = "ClientObjectManager";

        // Reports the region as loaded without running LoadMap.
        ClientModule.SendGameLoaded();
    }

    public void StartGame(string _mapName, IEnumerable<ModBundleData> _modBundleData, string _loadingText, string _loadingImage)
    {
        // Bundle lists are merged: the library is created the first time, and later only names not
        // already known are queued for loading.
        if (_modBundleData != null)
        {
            if (CustomBundleLibrary == null)
            {
                customBundleLibrary = new CustomBundleLibrary(_modBundleData);
            }
            else
            {
                foreach (ModBundleData curModBundleData in _modBundleData)
                {
                    if (!CustomBundleLibrary.Bundles.ContainsKey(curModBundleData.ModBundleName))
                    {
                        customBundleLibrary.AddBundleToLoad(curModBundleData);
                    }
                }
            }
        }
            
        // Three cases: "Login" enters the login region, a different map goes through the Loading
        // scene and LoadMap, and the same map only reports loaded. For example, moving from "A" to
        // "B" loads B, while "A" to "A" just sends the loaded message.
        if (_mapName == "Login")
        {
            mapName = _mapName;
            HandleEnterLoginRegion();
        }
        else if (_mapName != mapName)
        {
            PlayerPrefs.Save();
            // The order matters here: SwitchToLoadingScene clears mapName, so the new name has to
            // be assigned after it.
            SwitchToLoadingScene(_loadingImage);
            mapName = _mapName;

            if (_loadingText == null)
                _loadingText = "";

            // Started by name with a single argument; a null loading text has already been
            // replaced with an empty string.
            StartCoroutine("LoadMap", _loadingText);
        }
        else // Within same region:
        {
            // A same-region arrival completes the transfer at once.
            RegionTransferInfo = null;
            ClientModule.SendGameLoaded();
        }
    }
    
    public void SwitchToLoadingScene(string _loadingImage = null)
    {
        // Resets the loading screen values before the Loading scene starts.
        LoadingUI.LoadingImage = _loadingImage;
        LoadingUI.LoadingText = "Loading...";
        LoadingUI.LoadingProgress = 0;

        IsExitingScene = true;

        PlayerPrefs.Save();
        // A single-mode load replaces every open scene except objects kept with DontDestroyOnLoad.
        UnityEngine.SceneManagement.SceneManager.LoadScene("Loading");
        mapName = "";
    }

    public void OnTransferInitiated()
    {
        // The flag set here keeps the FreezeScreen overlay up until the transfer completes or
        // fails.
        clientModule.IsTransferring = true;
        StartCoroutine(GameObjectSingleton<ApplicationController>.Instance.FreezeScreen());
    }

    public void OnTransferFailed()
    {
        // Clearing the flag lets FreezeScreen remove its overlay once no streamer is loading.
        clientModule.IsTransferring = false;
    }

    public void OnSubregionTransfer()
    {
        // Destroy all objects except player:
        DynamicObject[] allObjs = ClientObjectManager.Instance.AllObjects.ToArray();
        // The loop walks an array copy, so destroying objects cannot change the collection being
        // enumerated. Objects whose top-level owner is the player, such as items attached to the
        // player, are kept.
        foreach(DynamicObject obj in allObjs) {
            if(ClientObjectManager.Instance.GetTopLevelObject(obj) != GameObjectSingleton<ApplicationController>.Instance.Player) {
                ClientObjectManager.Instance.DestroyObject(obj, false);   // this object is still in our parent's list -- we can't modify it till after.
            }
        }
    }

    public void TransferRegion(string _connectStr, string _regionAddress, string _worldName)
    {
        Debug.Log("[ApplicationController::TransferRegion] Recieved tranfer request. Destination: " + _connectStr + ", RegionAddr: " + _regionAddress);
        // Recorded so the transfer counts as in progress until LoadMap or a same-region StartGame
        // clears it.
        RegionTransferInfo = new TransferInfo {
            RegionAddress = _regionAddress,
            WorldName = _worldName
        };

        // To switch servers we need to completely destroy all remote objects.
        // HandleEnterWorld will be called once we finish loading the next map.
        if(_worldName != "Login")
        {
            // A "Login" destination neither loads a new scene nor purges objects here.
            if(_worldName != mapName)
            {  // Crossing a Map boundary (cutscene/instance/whatever).
                SwitchToLoadingScene();               
            }
            else
            { // Crossing a region boundary.  Purge remote objects!
                OnSubregionTransfer();
            }
        }

        // The old gameplay connection is closed before DelayedStartMultiplayer opens one to the
        // new address; StartMultiplayer overwrites the field.
        if (tcpMessageClient != null)
            messageSystem.ShutdownMessageProcessor("ClientToGameplay");

        StartCoroutine(DelayedStartMultiplayer(_connectStr));
    }

    public void OnLoginSuccess(string _userId, string _newsMessage)
    {
        // The server's user id replaces the locally generated GUID.
        userId = _userId;

        // With a pending address, from --connect or an earlier selection, the server is selected
        // straight away and the success callback is not invoked.
        if(selectedServerAddress != null) {
            SendServerSelected(selectedServerAddress);
        }
        else if(ConnectSuccessCallback != null) {
            ConnectSuccessCallback(_userId, _newsMessage);
        }
    }

    public void OnLoginFailed(string _reason, string _errorCode)
    {
        // A login failure always closes every connection, whether or not a UI callback is
        // registered.
        if(ConnectFailedCallback != null) {
            ConnectFailedCallback(_reason, _errorCode);
        }

        ShutdownNetwork();
    }
    /// <summary>
    /// This and the following forwarders drop the event when no UI callback is registered.
    /// </summary>
    public void OnLoginCreateOrLinkAccount(){
        if(CreateOrLinkAccountCallback != null)
        {
            CreateOrLinkAccountCallback();

        }

    }
    public void OnLoginCreateOrLinkAccountFailure(string _reason){
        if(CreateOrLinkAccountFailureCallback != null)
        {
            CreateOrLinkAccountFailureCallback(_reason);
        }
    }
    public void OnLoginQueueUpdate(int _position, int _queueSize) {
        if(LoginQueueUpdateCallback != null) {
            LoginQueueUpdateCallback(_position, _queueSize);
        }
    }

    public void OnLoginWait(string _loginWaitMsg) {
        if(LoginWaitCallback != null) {
            LoginWaitCallback(_loginWaitMsg);
        }
    }

    public void OnApplicationQuit()
    {
        Debug.Log("[ApplicationController::OnApplicationQuit] Shutting down");

        // Quits without loading the Login scene.
        ExitGame(true, false);
    }

    public void ShutdownNetwork()
    {
        // Both processors are closed first, then the message system, then the module. The same
        // MessageSystem instance stays in place and is used by later connections.
        if(tcpMessageClient != null)
        {
            messageSystem.ShutdownMessageProcessor("ClientToGameplay");
            tcpMessageClient = null;
        }
        if(loginMessageClient != null)
        {
            messageSystem.ShutdownMessageProcessor("ClientToLogin");
            loginMessageClient = null;
        }

        if (messageSystem != null)
        {
            messageSystem.Shutdown();
        }
        
        if(clientModule != null)
        {
            clientModule.Shutdown();
            clientModule = null;
        }
    }


    public void ExitGame(bool _shouldQuit, bool _returnToLogin = true)
    {
        Debug.Log("[ApplicationController::ExitGame] Exiting game");
        IsExitingScene = true;

        // Player.OnLogout runs before ShutdownNetwork, while the connections still exist.
        if (Player != null)
            Player.OnLogout();

        ShutdownNetwork();

        if(_shouldQuit)
            Application.Quit();
        else
        {
            // Clears the selection and returns to Login, so a later login shows the server list
            // instead of auto-connecting.
            serverSelected = false;
            selectedServerAddress = null;
            gameState = GameState.Login;
            // Custom bundles are unloaded and the Login scene is loaded only when returning to
            // login is requested.
            if (_returnToLogin)
            {
                if (customBundleLibrary != null)
                {
                    customBundleLibrary.UnloadCustomBundles();
                    customBundleLibrary = null;
                }
                mapName = "";
                UnityEngine.SceneManagement.SceneManager.LoadScene("Login");
            }
        }
    }

    public void ConnectToSteam()
    {
        // Requests a Steam ticket asynchronously; the result arrives in SteamAuthTokenRecieved.
        SteamModule.Instance.GetAuthenticatedSteamAuthTicket(SteamAuthTokenRecieved);
    }

    private void SteamAuthTokenRecieved(bool success, string token, string error)
    {
        Debug.Log("SteamAuthTokenRecieved");
        // A failed ticket is reported like any login failure, using the "SteamAuth" code.
        if (!success)
        {
            OnLoginFailed("Error authenticating with Steam: " + error, "SteamAuth");
            return;
        }

        // The ticket is stored as AuthCode before the login connection is opened.
        AuthCode = token;

        ConnectToLogin();
    }

    public void ConnectToLogin()
    {
        Debug.Log("ConnectToLogin");
        // Connects only when no login connection is open, creating and registering a new
        // ClientModule for it.
        if (loginMessageClient == null)
        {
            clientModule = new ClientModule(messageSystem);
            messageSystem.RegisterModule(clientModule);
            loginMessageClient = RemoteMessageProcessor.InstantiateClient(messageSystem, "ClientToLogin", c_loginServer, c_loginPort);
        }
    }

    public void CreateAccount(string _emailAddress)
    {
        Debug.Log("CreateAccount");

        // Without a login connection the request becomes a login failure, which also closes all
        // connections. LinkAccount reports the same failure with its own error code.
        if (loginMessageClient == null)
        {
            OnLoginFailed("Disconnected from Login Server!", "LoginConnection");
        }
        else
        {
            clientModule.SendCreateAccount(_emailAddress);
        }
    }
    
    public void LinkAccount(string _username, string _password)
    {
        Debug.Log("LinkAccount");

        if (loginMessageClient == null)
        {
            OnLoginFailed("Disconnected from Login Server!", "LoginConnection2");
        }
        else
        {
            clientModule.SendLinkAccount(_username, _password);
        }
    }

    public string GetCharacterPersistentDataPath(bool createIfNotExist)
    {
        // Builds persistentDataPath/userId/characterId. For example, user "abc" with player object
        // 42 gives ".../abc/42". Without a player the last folder is "Default", and an empty user
        // id becomes "00-0000".
        string userIdStr = "00-0000";
        if(UserId != null && UserId != "")
            userIdStr = UserId;

        string characterId = "Default";
        if (GameObjectSingleton<ApplicationController>.Instance.Player != null)
            characterId = GameObjectSingleton<ApplicationController>.Instance.Player.ObjectId.ToString();

        string path = Path.Combine(Application.persistentDataPath, userIdStr, characterId);

        if (createIfNotExist)
        {
            // With createIfNotExist, the user folder is created first and then the character
            // folder.
            string userDir = Path.Combine(Application.persistentDataPath, userIdStr);
            if (!Directory.Exists(userDir))
                Directory.CreateDirectory(userDir);

            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }
        
        return path;
    }   

    private void LoadSettings()
    {        
        //Quality
        if (PlayerPrefs.HasKey("qualityLevel2"))
            QualitySettings.SetQualityLevel(PlayerPrefs.GetInt("qualityLevel2"));
        else
            QualitySettings.SetQualityLevel(QualitySettings.names.Length - 1);
        
        //Sound Volumes
        float masterVol = 1.0f;
        // The defaults here match those in Start, with music at 0.5 under "musicVolume2".
        if (PlayerPrefs.HasKey("masterVolume"))
            masterVol = PlayerPrefs.GetFloat("masterVolume");

        float soundVol = 1.0f;
        if (PlayerPrefs.HasKey("soundVolume"))
            soundVol = PlayerPrefs.GetFloat("soundVolume");

        float musicVol = 0.5f;
        if (PlayerPrefs.HasKey("musicVolume2"))
            musicVol = PlayerPrefs.GetFloat("musicVolume2");

        float ambVol = 1.0f;
        if (PlayerPrefs.HasKey("ambienceVolume"))
            ambVol = PlayerPrefs.GetFloat("ambienceVolume");

        //New FMOD VCAs
        try
        {
            FMOD.Studio.Bank MasterBank;
            // Every VCA in the master bank is visited and gets its level by path; unknown paths
            // are logged as warnings. A missing bus is caught and logged, and the remaining
            // settings still apply.
            FMODUnity.RuntimeManager.StudioSystem.getBank("bank:/Master Bank", out MasterBank);

            FMOD.Studio.VCA[] CurrentVCAs;            
            MasterBank.getVCAList(out CurrentVCAs);
                        
            int VCACount;
            MasterBank.getVCACount(out VCACount);

            string CurrentVCAPath = default(string);
            for (int i = 0; i < VCACount; ++i)
            {
                CurrentVCAs[i].getPath(out CurrentVCAPath);

                switch (CurrentVCAPath)
                {
                    case "vca:/MASTER":
                        CurrentVCAs[i].setVolume(masterVol);
                        break;
                    case "vca:/SFX":
                        CurrentVCAs[i].setVolume(soundVol);
                        break;
                    case "vca:/MUSIC":
                        CurrentVCAs[i].setVolume(musicVol);
                        break;
                    case "vca:/AMBIENCE":
                        CurrentVCAs[i].setVolume(ambVol);
                        break;
                    default:
                        Debug.LogWarning("VCA Path (" + CurrentVCAPath + ") not recognized.");
                        break;
                }
            }
        }
        catch (FMODUnity.BusNotFoundException e)
        {
            Debug.Log(e);
        }

        //UI Scale
        if (PlayerPrefs.HasKey("uiScale"))
        {
            // UI scale is applied only when a value was saved.
            float uiScale = PlayerPrefs.GetFloat("uiScale");
            GameUI.SetUIScale(uiScale);
        }

        //Mouse Control Scheme
        if (PlayerPrefs.HasKey("mouseControlScheme"))
        {
            string curControlScheme = PlayerPrefs.GetString("mouseControlScheme");
            // Any saved scheme other than "Default" is treated as WASD.
            if (curControlScheme == "Default")
                InputController.Instance.CurControlScheme = InputController.MouseControlScheme.Default;
            else
                InputController.Instance.CurControlScheme = InputController.MouseControlScheme.WASD;
        }
        else
            InputController.Instance.CurControlScheme = InputController.MouseControlScheme.Default;

        //Pathfinding
        if (PlayerPrefs.HasKey("pathfindingEnabled") && PlayerPrefs.GetInt("pathfindingEnabled") > 0)
        {
            // Autoattack is considered only when pathfinding is on; when the keys are absent,
            // neither flag is changed here.
            InputController.Instance.PathfindingEnabled = true;
            if (PlayerPrefs.HasKey("autoattackEnabled") && PlayerPrefs.GetInt("autoattackEnabled") > 0)
                InputController.Instance.AutoattackEnabled = true;
        }

        // Show all names
        if (PlayerPrefs.HasKey("AllNames"))
        {
            // A stored 1 means on; any other number means off.
            OverheadPanel.AllNames = PlayerPrefs.GetInt("AllNames") == 1;
        }
        
        // Show Names 
        if(PlayerPrefs.HasKey("ShowNamesOptions"))
        {
            // The stored integer is cast directly to the enum value.
            OverheadPanel.ShowNamesOptions = (OverheadPanel.ShowNamesOptionsEnum)PlayerPrefs.GetInt("ShowNamesOptions");
        }
        
        // Show target UID
        if(PlayerPrefs.HasKey("showTargetQuickKeys"))
        {
            OverheadPanel.ShowTargetQuickKeys = PlayerPrefs.GetInt("showTargetQuickKeys") == 1;
        }

        // OverheadChatSize
        if (PlayerPrefs.HasKey("overheadChatSize"))
        {
            OverheadPanel.OverheadChatSize = PlayerPrefs.GetInt("overheadChatSize");
        }

        // ChatWindow fontsize
        if (PlayerPrefs.HasKey("chatWindowFontSize"))
        {
            ChatWindow.ChatFontSize = PlayerPrefs.GetInt("chatWindowFontSize");
        }
        
        // Ambient Occlusion
        if(PlayerPrefs.HasKey("ambientOcclusion"))
        {
            // Ambient occlusion is toggled on the game camera's post-processing profile, if that
            // camera has one.
            bool shouldUseAO = PlayerPrefs.GetInt("ambientOcclusion") == 1;
            PostProcessingBehaviour camPostProcess = GameCamera.GetComponent<PostProcessingBehaviour>();
            if(camPostProcess)
            {
                camPostProcess.profile.ambientOcclusion.enabled = shouldUseAO;
            }
        }
        
        // Water reflections
        bool reflectionsEnabled = false;
        // Water reflections are off unless the saved value is 1.
        if(PlayerPrefs.HasKey("waterReflections"))
        {
            reflectionsEnabled = PlayerPrefs.GetInt("waterReflections") == 1;
        }

        AQUAS_Reflection.SetRelectionsEnabled(reflectionsEnabled);

        //FPS
        if (PlayerPrefs.HasKey("FPSLock"))
        {
            Application.targetFrameRate = PlayerPrefs.GetInt("FPSLock");
        }
        else
        {
            // Stores the default of 60 so the focus handler finds an FPSLock value later.
            PlayerPrefs.SetInt("FPSLock",60);
            Application.targetFrameRate = 60;
        }

        //Minimap
        if (PlayerPrefs.HasKey("MinimapLock"))
        {
            PlayerPrefs.GetInt("MinimapLock");
        }

        //Load any custom keymappings
        InputController.Instance.LoadCustomKeymappings();

        // On Windows, the depth-of-field component on the main camera, looked up by type name, is
        // turned off.
        if(Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
        {
            Component lastDofForNow = Camera.main.GetComponent("DepthOfFieldScatter");
            if(lastDofForNow != null)
            {
                ((MonoBehaviour)lastDofForNow).enabled = false;
            }
        }
    }

    public byte[] LoadCustomLocalizationFile(string path)
    {
        byte[] buffer = null;
        // A Localization.csv in the data folder takes priority over the built-in resource; null is
        // returned when neither exists. The path argument is not used.
        if (File.Exists(Application.dataPath + "/Localization.csv"))
        {
            buffer = File.ReadAllBytes(Application.dataPath + "/Localization.csv");
        }
        else
        {
            TextAsset textAsset = Resources.Load<TextAsset>("Localization");
            if (textAsset != null)
            {
                buffer = textAsset.bytes;
            }
        }
        return buffer;
    }

    // Play button mouse over sound
    public void PlayOnButtonMouseOver()
    {
        PlayOnButtonMouseOver(null);
    }

    public void PlayOnButtonMouseOver(string eventPath)
    {
        // An explicit event path always wins; the configured hover sound is used only when no path
        // is passed and a default is set. The click and close helpers below follow the same rule.
        if (string.IsNullOrEmpty(eventPath) && !string.IsNullOrEmpty(FMODButtonHoverPath))
        {
            RuntimeManager.PlayOneShot(FMODButtonHoverPath);
        }
        else
        {
            RuntimeManager.PlayOneShot(eventPath);
        }
    }

    // Play button click sound
    public void PlayOnButtonClick()
    {
        PlayOnButtonClick(null);
    }

    public void PlayOnButtonClick(string eventPath)
    {
        if (string.IsNullOrEmpty(eventPath) && !string.IsNullOrEmpty(FMODButtonClickPath))
        {
            RuntimeManager.PlayOneShot(FMODButtonClickPath);
        }
        else
        {
            RuntimeManager.PlayOneShot(eventPath);
        }
    }

    // Play window close sound
    public void PlayOnCloseWindow()
    {
        PlayOnCloseWindow(null);
    }

    public void PlayOnCloseWindow(string eventPath)
    {
        if (string.IsNullOrEmpty(eventPath) && !string.IsNullOrEmpty(FMODButtonClosePath))
        {
            RuntimeManager.PlayOneShot(FMODButtonClosePath);
        }
        else
        {
            RuntimeManager.PlayOneShot(eventPath);
        }
    }

    public void DispatchStoreRequest(CommerceRequestTypes.CommerceRequestType cmd, string uuid, object[] args)
    {
        // Without a client module, the request is answered at once with an empty result string.
        if(clientModule != null) {
            clientModule.DispatchStoreRequest(cmd, uuid, args);
        }
        else {
            InGameStoreRequestResultCallback(cmd, uuid, "");
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using CoreUtil;
using CoreUtil.ShardEngineMath;
using CoreUtil.ShardShared;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

// The mobile the local user controls. It moves at once on the user's input and tells the server
// with a PlayerMoveMessage (start position, path, speed modifier); the server's paths for it are
// applied only when forced, and a blocked move puts it back. It also keeps the user's hotbar,
// group, conflicts, music and the server's movement permissions.
public class LocalPlayer : MobileInstance
{
    public enum InteractType
    {
        None,
        Primary,
        Secondary
    }

    public class ConflictStatus
    {
        public float ExpirationTime;
        public string Type;
    }

    // Room for the server's hotbar slots; the five pages of ten (HotbarItemAction.NumPages) use the first 50.
    public const int c_NumHotbarSlots = 80;

    /// <summary>
    /// Interact range used when no InputController exists to supply objectInteractRange.
    /// </summary>
    private const float c_DefaultInteractRange = 5f;
    /// <summary>
    /// While a direction is held, the move is resent every 0.25 s, or sooner once the heading turns
    /// more than 10 degrees from the last one sent.
    /// </summary>
    private const float c_DirectionResendSecs = 0.25f;
    private const float c_DirectionResendAngle = 10f;
    /// <summary>
    /// A walk to an object is repathed only after the object moves more than 1 unit from where the
    /// last path aimed, and at most every 0.25 s.
    /// </summary>
    private const float c_TargetRepathDistance = 1f;
    private const float c_TargetRepathSecs = 0.25f;

    // Speed modifiers the server accepts: walking uses the lowest, running the highest.
    private static readonly float[] defaultRunSpeeds = { 0.5f, 1f };
    /// <summary>
    /// Replaced by the server's list and put back on logout; GetSpeedMod falls back to the defaults
    /// when this is null or empty.
    /// </summary>
    public static float[] ValidRunSpeeds = defaultRunSpeeds;

    /// <summary>
    /// Static, so one music event is shared by every LocalPlayer instance.
    /// </summary>
    private static EventInstance musicInstance;
    private static string musicPath;

    public ServerUserAction[] HotbarActions = new ServerUserAction[c_NumHotbarSlots];
    public HashSet<ulong> GroupMembers = new HashSet<ulong>();
    public Dictionary<ulong, ConflictStatus> Conflicts = new Dictionary<ulong, ConflictStatus>();

    #region Server Permissions

    public bool ServerAllowPathFinding = true;
    public bool ServerForceEnablePathfinding = false;
    public bool ServerAllowPathFindToMobileTarget = true;
    public bool ServerAllowMobileBarDrags = false;

    #endregion

    // Id of the object being walked to, 0 when none.
    [HideInInspector]
    public ulong pathTargetObj;

    private InteractType pathInteractType;
    private Vector3 lastTargetPathPos;
    private float nextRepathTime;
    /// <summary>
    /// -1 when no delayed stop is pending; StopPathing sets it and ResetMoveState clears it.
    /// </summary>
    private float pendingStopTime = -1f;

    private bool isDirectionMoving;
    private Vector3 lastSentDirection;
    private float lastSentSpeedMod;
    private float nextDirectionSendTime;

    private bool isWalking;
    private bool autozoomEnabled = true;
    private bool isAutoZoomed;
    /// <summary>
    /// NaN never compares equal, so the first UpdateIndoors always raycasts.
    /// </summary>
    private Vector3 lastIndoorCheckPos = new Vector3(float.NaN, float.NaN, float.NaN);

    private string primedSpell;
    private string primedSpellType;
    /// <summary>
    /// -1 while no spell is primed.
    /// </summary>
    private int primedSlot = -1;

    #region Properties

    public override bool IsLocalPlayer
    {
        get { return true; }
    }

    public bool IsWalking
    {
        get { return isWalking; }
        set { isWalking = value; }
    }

    public bool AutozoomEnabled
    {
        get { return autozoomEnabled; }
        set
        {
            autozoomEnabled = value;
            // Turning auto-zoom off while zoomed in restores the normal camera; turning it on
            // waits for the next indoor check after a move.
            if (!autozoomEnabled && isAutoZoomed)
            {
                SetCameraIndoorZoom(false);
            }
        }
    }

    public string PrimedSpell
    {
        get { return primedSpell; }
    }

    public string PrimedSpellType
    {
        get { return primedSpellType; }
    }

    public int PrimedSlot
    {
        get { return primedSlot; }
    }

    public float InteractRange
    {
        get { return InputController.Instance != null ? InputController.Instance.objectInteractRange : c_DefaultInteractRange; }
    }

    private bool CanMove
    {
        // Path, direction and object walks are all refused while frozen or equipped.
        get { return frozenState == MobileFrozenState.NotFrozen && !IsEquipped; }
    }

    #endregion

    #region Life Cycle

    protected override void Start()
    {
        base.Start();

        // Auto-zoom is on unless the saved value is 0.
        AutozoomEnabled = PlayerPrefs.GetInt("autozoomEnabled", 1) != 0;
        CameraFocusObj = this;

        if (!ToggleFlyCamera.IsOn && !ToggleGodView.IsOn)
        {
            if (GameObjectSingleton<ApplicationController>.Instance != null)
            {
                GameObjectSingleton<ApplicationController>.Instance.SetStreamerFocus(transform);
            }
            if (DayNightCycle.Instance != null)
            {
                DayNightCycle.Instance.GameCenter = transform;
            }
        }

        if (GetComponent<PlayerAudioController>() == null)
        {
            gameObject.AddComponent<PlayerAudioController>();
        }

        ObjectTransparencyController transparency = FindObjectOfType<ObjectTransparencyController>();
        if (transparency != null && transform.Find("Collider") != null)
        {
            transparency.Initialize(this);
        }

        if (FloatingPanelManager.Instance != null)
        {
            FloatingPanelManager.Instance.LoadFloatingPanelLayout();
        }
    }

    protected override void Update()
    {
        base.Update();

        // Fires a stop that StopPathing delayed, and tells the server.
        if (pendingStopTime >= 0f && Time.time >= pendingStopTime)
        {
            StopPathingNow(true);
        }

        UpdatePathTarget();
        UpdateIndoors();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        // When another mobile is taken over, only this component goes; its audio controller
        // goes with it.
        PlayerAudioController audioController = GetComponent<PlayerAudioController>();
        if (audioController != null)
        {
            Destroy(audioController);
        }
    }

    public void OnLogout()
    {
        if (FloatingPanelManager.Instance != null)
        {
            FloatingPanelManager.Instance.SaveFloatingPanelLayout();
        }
        StopMusic();
        StopPathingNow(false);
        GroupMembers.Clear();
        Conflicts.Clear();
        HandleClearPrimed();
        ValidRunSpeeds = defaultRunSpeeds;
        if (isAutoZoomed)
        {
            SetCameraIndoorZoom(false);
        }
    }

    #endregion

    #region Music

    public void PlayMusic(string _eventPath)
    {
        // The same event that is still valid keeps playing rather than restarting.
        if (musicPath == _eventPath && musicInstance.isValid())
        {
            return;
        }

        StopMusic();
        musicInstance = RuntimeManager.CreateInstance(_eventPath);
        musicInstance.start();
        musicPath = _eventPath;
    }

    public void StopMusic()
    {
        if (musicInstance.isValid())
        {
            musicInstance.stop(STOP_MODE.ALLOWFADEOUT);
            musicInstance.release();
        }
        // Cleared after release so isValid fails and the next PlayMusic creates a new instance.
        musicInstance = default(EventInstance);
        musicPath = null;
    }

    #endregion

    #region Server State

    public void HandleSpellPrimed(string _spell, string _spellType, double _guiIndex)
    {
        primedSpell = _spell;
        primedSpellType = _spellType;
        // The index arrives as a double and is truncated.
        primedSlot = (int)_guiIndex;
    }

    public void HandleClearPrimed()
    {
        primedSpell = null;
        primedSpellType = null;
        primedSlot = -1;
    }

    // The status icon name for a mobile this player is in conflict with, or null. Expired
    // conflicts are dropped.
    public string GetConflictStatus(MobileInstance _mobile)
    {
        ConflictStatus status;
        if (_mobile == null || !Conflicts.TryGetValue(_mobile.ObjectId, out status))
        {
            return null;
        }
        // Expired entries are only removed when asked about here.
        if (status.ExpirationTime <= Time.time)
        {
            Conflicts.Remove(_mobile.ObjectId);
            return null;
        }
        return status.Type;
    }

    public bool IsInGuildWith(MobileInstance _mobile)
    {
        if (_mobile == null || _mobile == this)
        {
            return false;
        }
        string guild = GetObjectProperty<string>("Guild");
        // A player with no guild is never in a guild with anyone.
        return !string.IsNullOrEmpty(guild) && guild == _mobile.GetObjectProperty<string>("Guild");
    }

    // The HUD's combat toggle and stance elements show the local player's own combat state.
    public override void OnObjectPropertyChanged(string _name, object _value)
    {
        base.OnObjectPropertyChanged(_name, _value);
        GameUI ui = GameObjectSingleton<ApplicationController>.Instance.GameUI;
        if (ui != null && _name == "CombatMode")
        {
            ui.SetCombatIndicator((bool)_value);
        }
        else if (ui != null && _name == "CombatStance")
        {
            ui.SetCombatStance((string)_value);
        }
    }

    public override void UpdateMobileState(MobileMovementType _movementType, MobileFrozenState _frozenState)
    {
        base.UpdateMobileState(_movementType, _frozenState);
        // A freeze stops the local path without telling the server.
        if (_frozenState != MobileFrozenState.NotFrozen)
        {
            StopPathingNow(false);
        }
    }

    public override void HandleBlockedMove(Vec3 _blockedPos, float _rotation, ulong _worldContainerId)
    {
        // Drops any object target and delayed stop first; the path is cleared after the base call
        // so the player stays at the blocked position.
        ResetMoveState();
        base.HandleBlockedMove(_blockedPos, _rotation, _worldContainerId);
        path = null;
    }

    public override void HandleMobileMove(IEnumerable<Vector3> _path, float _moveSpeedMod, Vec3 _startPos)
    {
        // A server move replaces any object walk or delayed stop in progress.
        ResetMoveState();
        base.HandleMobileMove(_path, _moveSpeedMod, _startPos);
    }

    #endregion

    #region Movement

    public void SetPathLocation(Vector3 _location, bool _isWalking)
    {
        if (!CanMove)
        {
            return;
        }

        // A range of 0 tries only the location itself, so a blocked location fails.
        List<Vector3> waypoints = FindPathTo(_location, 0f);
        // No path leaves any earlier movement and target untouched.
        if (waypoints == null)
        {
            return;
        }

        // Reset only after a path is found.
        ResetMoveState();
        float speedMod = GetSpeedMod(_isWalking);
        MoveAlong(waypoints, speedMod);
        SendMove(path, speedMod);
    }

    // Walks to the object until it is in interact range, then does the interaction: a primary one
    // uses it, a secondary one loots a container or asks for its menu.
    public void SetPathObject(ClientObject _target, InteractType _interactType = InteractType.None)
    {
        if (_target == null || _target.DynamicInst == null || !CanMove)
        {
            return;
        }

        ResetMoveState();
        DynamicObject targetObj = _target.DynamicInst;
        // Set after ResetMoveState, which would clear them.
        pathTargetObj = targetObj.ObjectId;
        pathInteractType = _interactType;

        // Already in range: the interaction runs at once and no path is sent.
        if (IsInInteractRange(_target))
        {
            ReachPathTarget(targetObj);
        }
        else
        {
            PathToTarget(targetObj);
        }
    }

    public void SetWalkDirection(Vector3 _offset)
    {
        SetDirection(_offset, true);
    }

    public void SetRunDirection(Vector3 _offset)
    {
        SetDirection(_offset, false);
    }

    public void SetWalkDirectionForMouse(Vector3 _direction)
    {
        // The cursor's distance doesn't change how far each step goes; only its direction counts.
        SetDirection(_direction.normalized * InputController.c_SingleMoveDistance, true);
    }

    public void SetRunDirectionForMouse(Vector3 _direction)
    {
        SetDirection(_direction.normalized * InputController.c_SingleMoveDistance, false);
    }

    public void StopPathing(float _delaySecs)
    {
        if (_delaySecs > 0f)
        {
            // A later call moves the stop time, and any new move cancels it.
            pendingStopTime = Time.time + _delaySecs;
        }
        else
        {
            StopPathingNow(true);
        }
    }

    private void StopPathingNow(bool _notifyServer)
    {
        ResetMoveState();
        // Already stopped: nothing is sent, though target and delayed stop are still cleared.
        if (path == null && currentMovementSpeed <= 0f)
        {
            return;
        }

        path = null;
        destination = transform.position;
        UpdateMovementSpeed(0f);
        if (_notifyServer)
        {
            // An empty path tells the server to stop.
            SendMove(Enumerable.Empty<Vector3>(), currentMoveSpeedMod);
        }
    }

    // Keys and a held mouse move a short way ahead each frame; the server hears of it when the
    // direction or speed changes and a few times a second while it is held.
    private void SetDirection(Vector3 _offset, bool _isWalking)
    {
        // Height is ignored; an offset shorter than 0.01 is no move.
        _offset.y = 0f;
        if (!CanMove || _offset.sqrMagnitude < 0.0001f)
        {
            return;
        }

        // Read before ResetMoveState clears it.
        bool wasDirectionMoving = isDirectionMoving;
        ResetMoveState();
        float speedMod = GetSpeedMod(_isWalking);
        MoveAlong(new List<Vector3> { transform.position + _offset }, speedMod);

        // Holding a key steady sends about four moves a second, since the 0.25 s window is the
        // only trigger left.
        if (!wasDirectionMoving || speedMod != lastSentSpeedMod || Time.time >= nextDirectionSendTime
            || Vector3.Angle(_offset, lastSentDirection) > c_DirectionResendAngle)
        {
            SendMove(path, speedMod);
            // Updated only when sent, so a slow turn adds up until it passes 10 degrees from the
            // last sent direction.
            lastSentDirection = _offset;
            lastSentSpeedMod = speedMod;
            nextDirectionSendTime = Time.time + c_DirectionResendSecs;
        }
        // Set after ResetMoveState, which clears it.
        isDirectionMoving = true;
    }

    private void ResetMoveState()
    {
        pendingStopTime = -1f;
        pathTargetObj = 0;
        pathInteractType = InteractType.None;
        isDirectionMoving = false;
    }

    private float GetSpeedMod(bool _isWalking)
    {
        float[] speeds = ValidRunSpeeds != null && ValidRunSpeeds.Length > 0 ? ValidRunSpeeds : defaultRunSpeeds;
        // With the defaults, walking uses 0.5 and running 1.
        return _isWalking ? speeds.Min() : speeds.Max();
    }

    private void MoveAlong(List<Vector3> _path, float _speedMod)
    {
        currentMoveSpeedMod = _speedMod;
        // _path must hold at least one point.
        StartMove(_path[0]);
        path = _path;
    }

    private void SendMove(IEnumerable<Vector3> _path, float _speedMod)
    {
        ApplicationController app = GameObjectSingleton<ApplicationController>.Instance;
        if (app == null || app.ClientModule == null)
        {
            return;
        }
        // The start is the current position; waypoints go out as server 2D positions.
        app.ClientModule.SendPlayerMove(transform.position, _path.Select(item => UnityUtil.ConvertToServerPos2(item)).ToArray(), _speedMod);
    }

    private void PathToTarget(DynamicObject _target)
    {
        float speedMod = GetSpeedMod(isWalking);
        // Kept so UpdatePathTarget can tell how far the target has moved.
        lastTargetPathPos = GetTopLevelTransform(_target).position;
        nextRepathTime = Time.time + c_TargetRepathSecs;
        // The path ends up to InteractRange short of the target.
        List<Vector3> waypoints = FindPathTo(lastTargetPathPos, InteractRange);
        if (waypoints == null)
        {
            // An unreachable target ends the walk and tells the server.
            StopPathingNow(true);
            return;
        }
        MoveAlong(waypoints, speedMod);
        SendMove(path, speedMod);
    }

    // Waypoints around what the collision map blocks, ending at the free point nearest the location
    // on the way back here within _range (an object blocks its own cells); null when none is reached.
    private List<Vector3> FindPathTo(Vector3 _location, float _range)
    {
        CollisionPathMap map = ClientObjectManager.Instance != null ? ClientObjectManager.Instance.CollisionPathMap : null;
        if (map == null)
        {
            // Without a collision map the path is a straight line to the location, with no range
            // applied.
            return new List<Vector3> { _location };
        }

        // With a range of 5 it tries points 0, 1, 2, 3, 4 and 5 units back toward the player;
        // MoveTowards stops at the player's own position.
        for (float back = 0f; back <= _range; back += 1f)
        {
            Vector3 goal = Vector3.MoveTowards(_location, transform.position, back);
            if (map.IsPassable(UnityUtil.ConvertToServerPos(goal)))
            {
                Vec2[] waypoints = map.FindPath(UnityUtil.ConvertToServerPos2(transform.position), UnityUtil.ConvertToServerPos2(goal), new MobileCollisionEntry[0]);
                // Only the first free point is tried; if no path reaches it, the result is null
                // without trying further back.
                return waypoints != null ? waypoints.Select(item => UnityUtil.ConvertToClientPos(item)).ToList() : null;
            }
        }
        return null;
    }

    private void UpdatePathTarget()
    {
        if (pathTargetObj == 0)
        {
            return;
        }

        DynamicObject target = ClientObjectManager.Instance != null ? ClientObjectManager.Instance.GetDynamicObjectById(pathTargetObj) : null;
        if (target == null || target.PendingDestroy)
        {
            // A target that is gone or being destroyed ends the walk.
            StopPathingNow(true);
        }
        else if (IsInInteractRange(target.ClientObjComp))
        {
            ReachPathTarget(target);
        }
        else if (Time.time >= nextRepathTime
            && (path == null || Vector3.Distance(GetTopLevelTransform(target).position, lastTargetPathPos) > c_TargetRepathDistance))
        {
            PathToTarget(target);
        }
    }

    private void ReachPathTarget(DynamicObject _target)
    {
        // Read before StopPathingNow resets it to None.
        InteractType interaction = pathInteractType;
        StopPathingNow(true);

        if (interaction == InteractType.Primary)
        {
            _target.DoDoubleClickAction();
        }
        else if (interaction == InteractType.Secondary)
        {
            if (_target.IsContainer())
            {
                // Secondary use of a container loots everything in it by object id.
                GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("lootall " + _target.ObjectId, 0);
            }
            else
            {
                _target.HandleMouseAltClick();
            }
        }
    }

    #endregion

    #region Interaction

    public bool IsInInteractRange(ClientObject _object)
    {
        if (_object == null)
        {
            return false;
        }

        // A dynamic object is measured at its top-level object, otherwise at its own transform.
        Transform target = _object.DynamicInst != null ? GetTopLevelTransform(_object.DynamicInst) : _object.transform;
        return IsInInteractRange(target, InteractRange);
    }

    public bool IsInInteractRange(Transform _target, float _range)
    {
        // Inclusive, and measured in 3D, so height difference counts.
        return _target != null && Vector3.Distance(transform.position, _target.position) <= _range;
    }

    public void DoPickup(DynamicObject _object)
    {
        ApplicationController app = GameObjectSingleton<ApplicationController>.Instance;
        if (_object != null && app != null && app.ClientModule != null)
        {
            app.ClientModule.SendRequestPickUp(_object.ObjectId);
        }
    }

    // Targets the object; with auto-attack on it also enters combat mode.
    public void AttackObject(DynamicObject _target)
    {
        if (_target == null || _target == this || InputController.Instance == null)
        {
            return;
        }

        InputController.Instance.SetCurrentTarget(_target);
        // Sent only outside combat, because the command toggles combat mode.
        if (InputController.Instance.AutoattackEnabled && !IsInCombatMode())
        {
            GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("toggleCombat", 0);
        }
    }

    private Transform GetTopLevelTransform(DynamicObject _object)
    {
        if (ClientObjectManager.Instance == null)
        {
            return _object.transform;
        }
        return ClientObjectManager.Instance.GetTopLevelObject(_object).transform;
    }

    #endregion

    #region Indoors

    // Under a roof the player is lit as an interior and, with auto-zoom on, the camera closes in.
    private void UpdateIndoors()
    {
        // Standing still skips the roof raycast.
        if (transform.position == lastIndoorCheckPos)
        {
            return;
        }
        lastIndoorCheckPos = transform.position;

        RaycastHit hit;
        bool isIndoors = UnityUtil.RaycastDown(transform.position, UnityUtil.RoofLayer, out hit);
        // Layers change only when the indoor state flips.
        if (isIndoors != isInteriorLit)
        {
            isInteriorLit = isIndoors;
            SetRendererLayerRecursively(isIndoors ? UnityUtil.InteriorLitLayer : UnityUtil.MobilesLayer);
        }

        if (autozoomEnabled && isIndoors != isAutoZoomed)
        {
            SetCameraIndoorZoom(isIndoors);
        }
    }

    private void SetCameraIndoorZoom(bool _isIndoors)
    {
        isAutoZoomed = _isIndoors;
        if (InputController.Instance != null && InputController.Instance.CameraPath != null)
        {
            InputController.Instance.CameraPath.SetIndoorZoom(_isIndoors);
        }
    }

    #endregion
}

/*
 * Drives the client-side view of one server-replicated world object. Initialize reads the server's
 * component entities to set cloak, hue, colour, scale, properties, collision bounds and position.
 * Later server updates arrive through SetPosition, OnObjectPropertyChanged and the Hue, Color and
 * IsCloaked setters. Every visual input funnels into RefreshShaderProperties, which writes colour,
 * hue, a per-object picker colour and cloak shader swaps into each cached child renderer through
 * per-material property blocks. Mouse handlers turn hover and clicks into glow, delayed tooltips,
 * target responses, drops, pathing or server commands. FMOD event instances and spawned effects
 * are tracked in lists so they can be updated, stopped and released, including on destroy or pool
 * return.
 */
using System.Collections;
using FMODUnity;
using HighlightingSystem;
using CoreUtil.ShardEngineMath;
using ShardsMessages.RegionToClient;
using System.Linq;
using System.Globalization;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base component for dynamic world objects; MobileInstance derives from it and is detected with
/// "as" casts, and the virtual members let subclasses change glow, tooltip, placement and click
/// behaviour.
/// </summary>
public class DynamicObject : MonoBehaviour
{
    #region Data

    /// <summary>
    /// Counter shared by every instance. Start takes the current value and then increments it, so
    /// the first started object gets 1, the next 2, and so on; an object that has not run Start
    /// keeps pickerId 0.
    /// </summary>
    private static uint nextPickerId = 1;

    /// <summary>
    /// Base colour from the server; ShaderColor uses it unless colorOveridden is set.
    /// </summary>
    protected Color color = Color.white;
    /// <summary>
    /// Used in place of color by ShaderColor only while colorOveridden is true.
    /// </summary>
    protected Color overrideColor = Color.white;
    /// <summary>
    /// Returned by GlowColor only while glowOveridden is true.
    /// </summary>
    protected Color overrideGlow = Color.white;
    /// <summary>
    /// Server property bag keyed by name, with values stored boxed. The typed getters unbox, so a
    /// value must be read back as the exact type it was stored as; numbers here are read as double.
    /// </summary>
    protected Dictionary<string, object> objectProperties = new Dictionary<string, object>();
    /// <summary>
    /// Original shaders per material slot, keyed by renderer instance id. A key is present exactly
    /// while that renderer has been switched to the cloaked shader, and it is removed once the
    /// originals are restored.
    /// </summary>
    protected Dictionary<int, Shader[]> defaultShaders = new Dictionary<int, Shader[]>();
    /// <summary>
    /// Transforms of effects spawned by PlayEffect; StopEffect matches entries by GameObject name
    /// and prunes destroyed ones.
    /// </summary>
    protected List<Transform> effectObjs = new List<Transform>();
    protected bool collisionEnabled = true;

    /// <summary>
    /// Only materials whose shader name is in this list get swapped to the cloaked shader, and only
    /// these get switched to the hue shader when a non-zero hue is applied.
    /// </summary>
    string[] cloakableShaders = { "Mobile/Diffuse", "Legacy Shaders/Diffuse", "Legacy Shaders/Specular", "Legacy Shaders/Transparent/Diffuse", "Legacy Shaders/Transparent/Cutout/Diffuse", "Custom/Diffuse-Hue", "Standard" };

    /// <value>The unique object identifier.</value>
    [HideInInspector] public ulong ObjectId;

    /// <summary>
    /// Zero means the object sits directly in the world. Any other value is the id of the object
    /// holding it, read by SetClientPosition, RefreshShaderProperties, PlayEffect and the click
    /// handlers.
    /// </summary>
    [HideInInspector] public ulong ContainerId;
    /// <summary>
    /// When true, ContainerId is treated as the mobile wearing this object, and shader refreshes
    /// and effects are forwarded to that mobile.
    /// </summary>
    [HideInInspector] public bool IsEquipped;
    /// <summary>
    /// Set by HandleMouseEnter and HandleMouseExit; UpdateGlow and the delayed tooltip both read
    /// it.
    /// </summary>
    [HideInInspector] public bool IsMouseOver;
    /// <summary>
    /// Found on the child named "ObjectBounds" during Initialize; that child is deactivated, but
    /// the reference is kept.
    /// </summary>
    [HideInInspector] public BoxCollider ObjectBounds;

    // On a rare case when the dynamic object has been already moved down stream and removed from our ClientObjectManager dictionary,
    // and then takes more than one frame to destroy this object.
    // We don't want to do weird stuff while it's pending destroy.
    [HideInInspector] public bool PendingDestroy;

    /// <summary>
    /// A second click less than 0.5 seconds after an unconsumed first click counts as a double
    /// click.
    /// </summary>
    private float doubleClickSpeed = 0.5f; // in seconds

    /// <summary>
    /// Caches the child scan in HasWalkableSurface; the scan runs on the first call and its result
    /// is reused afterwards.
    /// </summary>
    bool surfaceChecked = false;
    bool isWalkable = false;

    /// <summary>
    /// Same caching as surfaceChecked, for the roof-layer scan in HasInterior.
    /// </summary>
    bool interiorChecked = false;
    bool hasInterior = false;

    /// <summary>
    /// True once the last placement raycast hit something and the hit transform has not changed
    /// since; while true, SetPosition leaves the transform alone.
    /// </summary>
    [SerializeField] protected bool IsLocated;

    /// <summary>
    /// Client-space position last applied by SetPosition.
    /// </summary>
    protected Vector3 _clientPos;
    /// <summary>
    /// Number of placements since the last move. SetPosition raycasts only while this is 10 or
    /// less, so at most 11 placements happen before it stops until the object moves again.
    /// </summary>
    private int _countToUpdate;
    /// <summary>
    /// Transform hit by the most recent placement raycast; a different hit clears IsLocated so the
    /// object is placed again.
    /// </summary>
    private Transform _hitTransform;
    //double-click stuff
    private float lastClick = 0;
    /// <summary>
    /// Set after a double click consumes the previous click, so a third quick click is treated as a
    /// new single click instead of another double.
    /// </summary>
    private bool lastClickHandled = false;

    /// <summary>
    /// Hue index written to the shader's _Hue. Zero skips the switch to the hue shader.
    /// </summary>
    protected int hue;
    /// <summary>
    /// When true, ShaderColor uses overrideColor instead of color.
    /// </summary>
    protected bool colorOveridden;
    /// <summary>
    /// Only matters while glowOveridden is true; selects flashing over constant glow.
    /// </summary>
    protected bool glowPulsing;
    protected bool glowOveridden;
    /// <summary>
    /// Set by SetTargetted; it enables glow and, while the player is in combat mode, turns it red.
    /// </summary>
    protected bool isTargetted;
    protected string displayName;
    /// <summary>
    /// Created on demand by InitOverheadPanel and returned to the pool by ReleaseOverheadPanel.
    /// </summary>
    protected OverheadPanel overheadPanel;
    protected bool isCloaked;

    /// <summary>
    /// Last server-space position accepted by SetPosition; UpdateSurfacePosition replays it.
    /// </summary>
    protected Vec3 serverPos;
    /// <summary>
    /// Handle of the delayed-tooltip coroutine, so HandleMouseExit can stop it before it fires.
    /// </summary>
    protected Coroutine tooltipDelayRoutine;

    /// <summary>
    /// Sibling ClientObject fetched in Initialize. Many members dereference it, including the
    /// shader path and HoverCursor, so they must run after Initialize.
    /// </summary>
    protected ClientObject clientObjComp;

    protected uint pickerId;
    /// <summary>
    /// Filled in Awake and rebuilt by ChangeAppearance; destroyed entries are pruned before each
    /// shader refresh.
    /// </summary>
    private List<Renderer> renderCompCache;

    /// <summary>
    /// Instances started by PlaySoundAtLoc. StopSound, ReleaseStoppedEvents, OnDestroy and
    /// PoolOutObjectData remove and release them.
    /// </summary>
    private List<FMOD.Studio.EventInstance> fmodEvents = new List<FMOD.Studio.EventInstance>();

    #endregion

    #region Properties

    public ClientObject ClientObjComp
    {
        get { return clientObjComp; }
        set { clientObjComp = value; }
    }

    /// <summary>
    /// The setter refreshes shaders only when the value actually changes, so assigning the same hue
    /// costs nothing.
    /// </summary>
    [HideInInspector]
    public int Hue
    {
        get { return hue; }
        set
        {
            if (hue != value)
            {
                hue = value;
                RefreshShaderProperties();
            }
        }
    }

    /// <summary>
    /// Changing the colour, including only its alpha, triggers a full shader refresh; an alpha
    /// below 1 also makes RefreshShaderProperties treat the object as cloaked.
    /// </summary>
    public Color Color
    {
        get { return color; }
        set
        {
            if (color != value)
            {
                color = value;
                RefreshShaderProperties();
            }
        }
    }

    /// <summary>
    /// Toggling this re-runs RefreshShaderProperties, which swaps shaders in or out and sets alpha
    /// to 0.4 unless the ClientObject forbids transparency.
    /// </summary>
    public bool IsCloaked
    {
        get { return isCloaked; }
        set
        {
            if (isCloaked != value)
            {
                isCloaked = value;
                RefreshShaderProperties();
            }
        }
    }

    [HideInInspector]
    public string DisplayName
    {
        get { return displayName; }
    }

    [HideInInspector]
    public Dictionary<string, object> ObjectProperties
    {
        get { return objectProperties; }
        set { objectProperties = value; }
    }

    /// <summary>
    /// Looks up a direct child named "OverheadAnchor" on every call and yields null when there is
    /// none.
    /// </summary>
    public virtual Transform OverheadAnchor
    {
        get { return transform.Find("OverheadAnchor"); }
    }

    /// <summary>
    /// True while the transform editor has this GameObject selected; UpdateSurfacePosition then
    /// leaves the object where the editor put it.
    /// </summary>
    public bool IsTransforming
    {
        get 
        { 
            return ClientObjectTransformEditor.Instance != null && ClientObjectTransformEditor.Instance.SelectedObjects.Contains(gameObject);
        }
    }

    public uint PickerId
    {
        get { return pickerId; }
    }

    /// <summary>
    /// Used internally for mouse picking.  This color must be 100% unique for the picking render pass.  We will color all of our geometry with this color.
    /// </summary>
    public Color PickerColor
    {
        // Derived from pickerId, so it stays the same for the object's lifetime once Start has
        // run.
        get { return UnityUtil.ConvertToColor(pickerId); }
    }

    /// <summary>
    /// Alpha selection, for example with colour (1,0,0,0.5): doNotTransparent gives (1,0,0,1);
    /// cloaked gives (1,0,0,0.4); otherwise the colour's own alpha gives (1,0,0,0.5). RGB always
    /// comes from the override colour when one is set.
    /// </summary>
    protected virtual Color ShaderColor
    {
        get
        {
            Color color = colorOveridden ? overrideColor : this.color;
            float alpha = 1.0f;

            if (!clientObjComp.doNotTransparent)
            {
                if (isCloaked)
                {
                    alpha = 0.4f;
                }
                else
                {
                    alpha = color.a;
                }
            }
            return new Color(color.r, color.g, color.b, alpha);
        }
    }

    /// <summary>
    /// Priority: an override glow wins, then red when targeted while the local player is in combat
    /// mode, and white otherwise.
    /// </summary>
    protected virtual Color GlowColor 
    {
        get 
        { 
            if (glowOveridden) 
                return overrideGlow; 
            else if(isTargetted && GameObjectSingleton<ApplicationController>.Instance.Player.IsInCombatMode()) 
                return UnityEngine.Color.red; 
            else return Color.white; 
        }
    }

    /// <summary>
    /// Maps DefaultInteraction to a cursor name: "Buy" gives Buy, "Attack" gives Attack, and
    /// "Interact" gives MobileInteract. Anything else, including the default "Use", gives PickUp.
    /// It returns null when the ClientObject disallows interaction.
    /// </summary>
    public virtual string HoverCursor
    {
        get
        {
            if (clientObjComp.NoInteract)
                return null;

            string interaction = HasObjectProperty("DefaultInteraction") ? GetObjectProperty<string>("DefaultInteraction") : "Use";

            if (interaction == "Buy")
                return "Buy";
            else if(interaction == "Attack")
                return "Attack";
            else if (interaction == "Interact")
                return "MobileInteract";
            return "PickUp";
        }
    }

    /// <summary>
    /// A missing Weight reads as 0 through default(T). A value of -1 is what GetTooltip,
    /// GetKeyHints and UpdateGlow treat as no weight.
    /// </summary>
    public virtual double Weight { get { return GetObjectProperty<double>("Weight"); } }
    /// <summary>
    /// "Use" when the property is absent.
    /// </summary>
    public virtual string DefaultInteraction { get { return HasObjectProperty("DefaultInteraction") ? (string)GetObjectProperty("DefaultInteraction") : "Use"; } }
    /// <summary>
    /// A missing DenyPickup reads as false.
    /// </summary>
    public virtual bool PickupDisabled { get { return GetObjectProperty<bool>("DenyPickup"); } }
    /// <summary>
    /// True when either the ClientObject flag or a true NoInteract property is set.
    /// </summary>
    public virtual bool InteractionDisabled { get { return clientObjComp.NoInteract || (HasObjectProperty("NoInteract") && (bool)GetObjectProperty("NoInteract")); } }

    #endregion

    #region Initialization

    /// <summary>
    /// Builds the renderer cache before any shader refresh can run.
    /// </summary>
    protected virtual void Awake()
    {
        RefreshRendererCache();
    }

    /// <summary>
    /// A component that starts disabled gets no picker id and no picker colour, and Start does not
    /// run again for it.
    /// </summary>
    protected virtual void Start()
    {
        if (!enabled)
            return;

        pickerId = nextPickerId++;
        MouseObjectPicker.SetObjectPickerColor(this.gameObject, PickerColor);
    }

    /// <summary>
    /// Scene-level cleanup is skipped while the whole scene is exiting. Otherwise the overhead
    /// panel is released, walkable surfaces are recomputed because this one is going away, and the
    /// input target is cleared if it pointed here.
    /// </summary>
    public virtual void OnDestroy()
    {
        if (!ApplicationController.IsExitingScene)
        {
            ReleaseOverheadPanel();

            if (ClientObjectManager.Instance && HasWalkableSurface())
                ClientObjectManager.Instance.UpdateSurfacePositions();

            if (GameObjectSingleton<ApplicationController>.Instance && GameObjectSingleton<ApplicationController>.Instance.InputController
                && GameObjectSingleton<ApplicationController>.Instance.InputController.CurrentTarget == this)
            {
                GameObjectSingleton<ApplicationController>.Instance.InputController.SetCurrentTarget(null);
            }
        }

        // Walks backwards so each Remove shifts only entries that have already been visited.
        for (int i = fmodEvents.Count - 1; i >= 0; i--)
        {
            FMOD.Studio.EventInstance fmodEvent = fmodEvents[i];

            fmodEvent.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            fmodEvent.release();

            fmodEvents.Remove(fmodEvent);
        }
    }

    /// <summary>
    /// Repeats OnDestroy's cleanup for the case where the GameObject goes back to a pool instead of
    /// being destroyed.
    /// </summary>
    public virtual void PoolOutObjectData()
    {
        if (!ApplicationController.IsExitingScene)
        {
            ReleaseOverheadPanel();

            if (ClientObjectManager.Instance && HasWalkableSurface())
                ClientObjectManager.Instance.UpdateSurfacePositions();

            if (GameObjectSingleton<ApplicationController>.Instance && GameObjectSingleton<ApplicationController>.Instance.InputController
                && GameObjectSingleton<ApplicationController>.Instance.InputController.CurrentTarget == this)
            {
                GameObjectSingleton<ApplicationController>.Instance.InputController.SetCurrentTarget(null);
            }
        }

        for (int i = fmodEvents.Count - 1; i >= 0; i--)
        {
            FMOD.Studio.EventInstance fmodEvent = fmodEvents[i];

            fmodEvent.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            fmodEvent.release();

            fmodEvents.Remove(fmodEvent);
        }
    }

    /// <summary>
    /// Initializes the DynamicInstance with appropriate ComponentEntities
    /// to set up shared, transform and base components.
    /// </summary>
    /// <param name="_objectId"></param>
    /// <param name="_componentEntities"></param>
    public virtual void Initialize(ulong _objectId, ShardsMessages.RegionToClient.ComponentEntity[] _componentEntities)
    {
        // These flags are reset first so a reused GameObject does not carry container, equip or
        // placement state from its previous object.
        IsEquipped = false;
        ContainerId = 0;
        PendingDestroy = false;
        IsLocated = false;
        _countToUpdate = 0;

        // Must come before the Hue and Color setters below, because their RefreshShaderProperties
        // path dereferences clientObjComp. A BaseEntity must also be present, since it is
        // dereferenced without a check.
        clientObjComp = GetComponent<ClientObject>();
        clientObjComp.DynamicInst = this;

        BaseEntity baseEntity =
            ClientObjectManager.FindEntity<BaseEntity>(_componentEntities);
        
        // The backing field is set directly; InitializePosition below ends in
        // ClientObjectManager.UpdateObjectPosition, whose RefreshShaderProperties applies it.
        isCloaked = baseEntity.IsCloaked;
        // Each setter refreshes only on change. Hue refreshes with whatever colour is current at
        // that moment, and Color then refreshes again if it differs.
        Hue = (int)baseEntity.Hue;
        Color = UnityUtil.ConvertToColor(baseEntity.Color);
        UpdateScale(baseEntity.Scale);

        // Properties are replaced wholesale only when the server sends them; otherwise the
        // dictionary already on this component stays.
        SharedPropertyEntity sharedPropEntity = ClientObjectManager.FindEntity<SharedPropertyEntity>(_componentEntities);
        if (sharedPropEntity != null && sharedPropEntity.ObjectProperties != null)
            ObjectProperties = ClientObjectManager.ConvertToClientProps(sharedPropEntity.ObjectProperties);

        // Without collision data the bounds become an empty list rather than null.
        CollisionEntity collEntity = ClientObjectManager.FindEntity<CollisionEntity>(_componentEntities);
        if (collEntity != null && collEntity.CollisionBounds != null)
            clientObjComp.LocalCollisionBounds = collEntity.CollisionBounds.ToList();
        else
            clientObjComp.LocalCollisionBounds = new List<Rect3>();

        // The helper children named Collider and ObjectBounds are deactivated, but ObjectBounds
        // keeps its collider reference.
        Transform bounds = transform.Find("ObjectBounds");
        if (bounds != null)
        {
            ObjectBounds = bounds.GetComponent<BoxCollider>();
        }
        foreach (Transform child in transform)
        {
            if (child.name == "Collider" || child.name == "ObjectBounds")
            {
                child.gameObject.SetActive(false);
            }
        }

        // Replays only the first state property found, in this order. For example, an object
        // carrying both IsOpen and Variation gets only IsOpen re-sent to its listeners.
        if (HasObjectProperty("IsDestroyed"))
            OnObjectPropertyChanged("IsDestroyed", GetObjectProperty<bool>("IsDestroyed"));
        else if (HasObjectProperty("IsTriggered"))
            OnObjectPropertyChanged("IsTriggered", GetObjectProperty<bool>("IsTriggered"));
        else if (HasObjectProperty("IsActivated"))
            OnObjectPropertyChanged("IsActivated", GetObjectProperty<bool>("IsActivated"));
        else if (HasObjectProperty("IsOpen"))
            OnObjectPropertyChanged("IsOpen", GetObjectProperty<bool>("IsOpen"));
        else if (HasObjectProperty("Variation"))
            OnObjectPropertyChanged("Variation", GetObjectProperty<string>("Variation"));
        else if (HasObjectProperty("EmissionColor"))
            OnObjectPropertyChanged("EmissionColor", GetObjectProperty<string>("EmissionColor"));
        else if (HasObjectProperty("Text"))
            OnObjectPropertyChanged("Text", GetObjectProperty<string>("Text"));

        // A non-empty override replaces the prefab's FMOD path, which the identifier-based sound
        // methods prepend.
        if (HasObjectProperty("AudioIdentifierOverride") && GetObjectProperty<string>("AudioIdentifierOverride") != "")
        {
            clientObjComp.FMODAudioPath = GetObjectProperty<string>("AudioIdentifierOverride");
        }

        // Runs last so properties such as a container's WorldContainer flag are already known when
        // the object is positioned.
        InitializePosition(_componentEntities);
    }

    /// <summary>
    /// Requires a WorldPositionEntity among the entities, because it is dereferenced without a
    /// check.
    /// </summary>
    protected virtual void InitializePosition(ShardsMessages.RegionToClient.ComponentEntity[] _componentEntities)
    {
        WorldPositionEntity worldPosEntity =
            ClientObjectManager.FindEntity<WorldPositionEntity>(_componentEntities);

        ClientObjectManager.Instance.UpdateObjectPosition(this, worldPosEntity.WorldPos, worldPosEntity.Rotation, worldPosEntity.ContainerId, worldPosEntity.IsEquipped, true);
    }

    /// <summary>
    /// Refreshes only when turning the override on or changing its colour.
    /// </summary>
    public void SetOverrideColor(Color color)
    {
        if (!colorOveridden || overrideColor != color)
        {
            colorOveridden = true;
            overrideColor = color;
            RefreshShaderProperties();
        }
    }

    /// <summary>
    /// Does nothing when no override is active.
    /// </summary>
    public void ClearOverrideColor()
    {
        if (colorOveridden)
        {
            colorOveridden = false;
            RefreshShaderProperties();
        }
    }

    /// <summary>
    /// Always re-runs UpdateGlow, even when the values are unchanged.
    /// </summary>
    public void SetOverrideGlow(Color glow, bool isPulsing)
    {
        overrideGlow = glow;
        glowPulsing = isPulsing;
        glowOveridden = true;
        UpdateGlow();
    }

    public void ClearOverrideGlow()
    {
        glowOveridden = false;
        UpdateGlow();
    }

    /// <summary>
    /// Sends NotifyObjectPropertyChanged with a two-element array, name then value, to every
    /// component on this GameObject; having no receiver is not an error. The value is not stored in
    /// objectProperties here.
    /// </summary>
    public virtual void OnObjectPropertyChanged(string _name, object _value)
    {
        if (_name == "AudioIdentifierOverride")
        {
            clientObjComp.FMODAudioPath = (string)_value;
        }
        gameObject.SendMessage("NotifyObjectPropertyChanged", new object[] { _name, _value }, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// The object is parented to its container only when that container's WorldContainer property
    /// is true. The position is local, so it is relative to whatever parent is current. The
    /// container must be known to the manager, because it is dereferenced.
    /// </summary>
    public virtual void SetClientPosition(Vector3 _newPos)
    {
        if (ContainerId != 0)
        {
            DynamicObject containerInst = ClientObjectManager.Instance.GetDynamicObjectById(ContainerId);
            if (containerInst.GetObjectProperty<bool>("WorldContainer"))
            {
                transform.parent = containerInst.transform;
            }
        }

        transform.localPosition = _newPos;
    }

    /// <summary>
    /// Replays the last accepted server position through SetPosition unless the transform editor is
    /// holding the object.
    /// </summary>
    public virtual void UpdateSurfacePosition()
    {
        if (!IsTransforming)
            SetPosition(serverPos);
    }

    /// <summary>
    /// Placement surfaces always report false. Otherwise the method looks for SurfaceLayer objects
    /// among direct children and among children of any child whose name starts with "++", and
    /// caches the answer.
    /// </summary>
    public virtual bool HasWalkableSurface()
    {
        if (clientObjComp.PlacementSurface)
            return false;

        if (!surfaceChecked)
        {
            foreach (Transform child in transform)
            {
                if (child.gameObject.layer == UnityUtil.SurfaceLayer)
                {
                    isWalkable = true;
                    break;
                }
                
                if (child.name.StartsWith("++"))
                {
                    foreach (Transform subChild in child)
                    {
                        if (subChild.gameObject.layer == UnityUtil.SurfaceLayer)
                        {
                            isWalkable = true;
                            break;
                        }
                    }     
                }
            }
            surfaceChecked = true;
        }
        return isWalkable;
    }

    /// <summary>
    /// Checks direct children only, and caches the first answer.
    /// </summary>
    public virtual bool HasInterior()
    {
        if (!interiorChecked)
        {
            foreach (Transform child in transform)
            {
                if (child.gameObject.layer == UnityUtil.RoofLayer)
                {
                    hasInterior = true;
                    break;
                }
            }
            interiorChecked = true;
        }
        return hasInterior;
    }

    /// <summary>
    /// Example: a new position resets the count to 0. If the raycast hits floor A, the object is
    /// placed, IsLocated becomes true and the count becomes 1; a later call at the same position
    /// hits A again and leaves the transform untouched. If the raycast hits nothing, each call
    /// places the object again and increments the count until it passes 10, and then raycasting
    /// stops until the next move.
    /// </summary>
    public virtual void SetPosition(Vec3 _serverPos, bool _forceUpdate = false)
    {
        // An unloaded streamer or a forced update counts as a move, so the object is placed again
        // once the world geometry may have changed.
        if ((serverPos != _serverPos || !Streamer.IsLoaded) || _forceUpdate)
        {
            IsLocated = false;
            _countToUpdate = 0; //the object has moved, so resume updating
        }

        //ClientObject has not been located nearby AND has been updated for not many times
        //stop updating physics overtime to improve performance
        if (_countToUpdate <= 10)
        {
            Vector3 newPos = UnityUtil.ConvertToClientPos(_serverPos);
            RaycastHit hit = UnityUtil.GetRayCastHitFromPos(newPos);

            if (_hitTransform != hit.transform)
            {
                _hitTransform = hit.transform;
                IsLocated = false;
            }

            if (!IsLocated)
            {
                // serverPos is committed only when placement actually happens, so
                // UpdateSurfacePosition replays the last position that was placed.
                serverPos = _serverPos;
                _clientPos = newPos;

                if (_hitTransform != null)
                {
                    IsLocated = true;
                }
                else
                {
                    IsLocated = false;
                }

                SetClientPosition(_clientPos);

                // Not updating after several frames 
                _countToUpdate++;
            }
        }

        // A walkable object that moves shifts whatever stands on it, so every surface position is
        // recomputed.
        if (HasWalkableSurface())
            ClientObjectManager.Instance.UpdateSurfacePositions();

        if(ClientObjectTransformEditor.Instance && ClientObjectTransformEditor.Instance.SelectedObjects.Contains(gameObject))
        {
            ClientObjectTransformEditor.Instance.RefreshTransform();
        }
    }

    /// <summary>
    /// Needs Capacity both present and non-zero; it is stored as a double.
    /// </summary>
    public bool IsContainer()
    {
        return objectProperties.ContainsKey("Capacity") && GetObjectProperty<double>("Capacity") != 0;
    }

    /// <summary>
    /// Swaps this object's visual children for those of another prefab while keeping this component
    /// and its state. Ids outside the library range are ignored without a message. When the prefab
    /// fails to load, the manager's missing-object prefab is used instead.
    /// </summary>
    public virtual void ChangeAppearance(int _clientId, string _customAssetBundle)
    {
        if (_clientId >= 0 && _clientId < ClientObjectManager.Instance.ClientObjectLibrary.Length)
        {
            GameObject prefabObj = ClientObjectManager.Instance.LoadClientObject(_clientId, _customAssetBundle);
            if (prefabObj == null)
                prefabObj = ClientObjectManager.Instance.LoadMissingObject();

            if (prefabObj != null)
            {
                // Old children are collected before the new prefab is instantiated, so only the
                // previous visuals end up in this list.
                List<Transform> childrenToDestroy = new List<Transform>();

                //Iterate through the Children and then Destroy them...
                foreach (Transform oldChild in transform)
                {
                    childrenToDestroy.Add(oldChild);
                }

                // instantiate the new child into the hierarchy
                var childObject = (GameObject)Instantiate(prefabObj, Vector3.zero, new Quaternion());

                // Copied to a list first, because reparenting while enumerating
                // childObject.transform would change the collection being walked.
                List<Transform> transformsToWork = new List<Transform>();
                foreach (Transform child in childObject.transform)
                {
                    transformsToWork.Add(child);
                }

                foreach (Transform child in transformsToWork)
                {
                    // Assigning transform.parent keeps the world pose and rewrites local values.
                    // Saving and restoring them keeps the prefab's layout relative to this object
                    // instead.
                    Vector3 localPosition = child.localPosition;
                    Vector3 localScale = child.localScale;
                    Quaternion localRotation = child.localRotation;
                    child.parent = transform;
                    child.localPosition = localPosition;
                    child.localRotation = localRotation;
                    child.localScale = localScale;
                }

                clientObjComp.ClientId = _clientId;
                // Assumes the prefab root carries a ClientObject, because it is dereferenced
                // directly.
                clientObjComp.FMODAudioPath = childObject.GetComponent<ClientObject>().FMODAudioPath;
                clientObjComp.OptionalFMODFootstepPath = childObject.GetComponent<ClientObject>().OptionalFMODFootstepPath;

                var containerObject = GetComponent<ContainerObject>();

                if (containerObject != null)
                {
                    var newContainerObject = childObject.GetComponent<ContainerObject>();
                    if (newContainerObject != null)
                    {
                        containerObject.ContainerScenePrefab = newContainerObject.ContainerScenePrefab;
                    }
                }

                // we're done waiting, kill the old kids
                foreach (var child in childrenToDestroy)
                {
                    Destroy(child.gameObject);
                }

                // The renderer cache is rebuilt so the new renderers are included; the destroyed
                // old ones are dropped by RemoveDestroyedRenderers.
                RefreshRendererCache();
                RefreshShaderProperties();
                // By now every child has been moved out, so only the empty instantiated root is
                // destroyed.
                Destroy(childObject); // Destroy that empty gameobject
            }
            else
            {
                // Reached only when both the requested prefab and the missing-object fallback are
                // null.
                Debug.LogError("[ClientObject::ChangeAppearance] Missing prefab for client id: " + _clientId);
            }
        }
    }

    #endregion

    #region Layers-Related

    /// <summary>
    /// Sets the layer for everything all of this objects children except the surface layers.
    /// </summary>
    /// <param name="newLayer">The new layer to set.</param>
    public void SetLayerRecursively(int newLayer)
    {
        // The predicate returns false for surface, roof, no-pick and carried-object layers, so
        // objects on those layers keep their layer.
        UnityUtil.SetLayerRecursively(gameObject, newLayer, delegate (GameObject obj)
        {
            return (obj.layer != UnityUtil.SurfaceLayer && obj.layer != UnityUtil.RoofLayer && obj.layer != UnityUtil.NoPickLayer
                && obj.layer != UnityUtil.CarriedObjectLayer);
        });
    }

    /// <summary>
    /// Accepts only objects that have a Renderer and are not on the no-pick, TransparentFX or
    /// minimap-buildings layers.
    /// </summary>
    public bool RendererFilterFunc(GameObject targetObj)
    {
        return targetObj.GetComponent<Renderer>() != null
                  && targetObj.layer != UnityUtil.NoPickLayer
                  && targetObj.layer != UnityUtil.TransparentFXLayer
                  && targetObj.layer != UnityUtil.MinimapBuildingsLayer;
    }

    public void SetRendererLayerRecursively(int newLayer)
    {
        UnityUtil.SetLayerRecursively(gameObject, newLayer, RendererFilterFunc);
    }

    #endregion

    #region Sounds

    /// <summary>
    /// Plays the named state on the first Animator found on this object or its children, and does
    /// nothing when there is none.
    /// </summary>
    public virtual void PlayAnimation(string _animName)
    {
        Animator anim = GetComponentInChildren<Animator>();
        if (anim != null)
        {
            anim.Play(_animName);
        }
    }

    /// <summary>
    /// Binds the sound to the top-level holder of this object, or to the local player when
    /// requested. Nothing plays when the manager is missing or the event path does not resolve. The
    /// instance is tracked in fmodEvents so it can later be updated, stopped or released.
    /// </summary>
    public void PlaySoundAtLoc(string _audioItem, float _durationSecs = 0, string _backupAudioItem = "", bool _playOnLocalPlayer = false, Dictionary<string, float> _soundParameters = null)
    {
        FMOD.Studio.EventDescription eventDescription;

        if (_backupAudioItem != "")
            RuntimeManager.StudioSystem.getEvent(_audioItem, out eventDescription);
        if (ClientObjectManager.Instance != null)
        {
            DynamicObject objectToBindTo;
            if (!_playOnLocalPlayer)
                objectToBindTo = ClientObjectManager.Instance.GetTopLevelObject(this);
            else
                objectToBindTo = ClientObjectManager.Instance.GetDynamicObjectById(GameObjectSingleton<ApplicationController>.Instance.Player.ObjectId);

            if (RuntimeManager.StudioSystem.getEvent(_audioItem, out eventDescription) == FMOD.RESULT.OK)
            {
                FMOD.Studio.EventInstance instance = RuntimeManager.CreateInstance(_audioItem);

                if(_soundParameters != null)
                {
                    foreach (KeyValuePair<string, float> parameter in _soundParameters)
                    {
                        instance.setParameterByName(parameter.Key, parameter.Value);
                    }
                }

                fmodEvents.Add(instance);

                instance.start();

                if (_durationSecs > 0)
                {
                    // The timed stop matches by event path, so when two instances of the same
                    // event are playing, StopSound stops whichever appears first in the list.
                    StartCoroutine(_WaitForSecondsThenStop(_durationSecs, _audioItem));
                }

                // The instance follows the bound object's transform and passes along its Rigidbody
                // when it has one.
                RuntimeManager.AttachInstanceToGameObject(instance, objectToBindTo.transform, objectToBindTo.GetComponent<Rigidbody>());
            }
        }
    }

    IEnumerator _WaitForSecondsThenStop(float startToFadeTime, string audioItem)
    {
        yield return new WaitForSeconds(startToFadeTime);
        StopSound(audioItem, false, 0f);
    }

    /// <summary>
    /// Builds the path as FMODAudioPath + "_" + lower-cased item; for example, a path "P" and item
    /// "Open" give "P_open". It resolves the event's canonical path and plays that. If the
    /// ClientObject has no audio path or the event is missing, it only logs.
    /// </summary>
    public void PlaySoundWithIdentifierAtLoc(string _audioItem, float _durationSecs = 0, string _backupAudioItem = "", bool _playOnLocalPlayer = false, Dictionary<string, float> _soundParameters = null)
    {
        FMOD.Studio.EventDescription eventDescription;

        if (clientObjComp.FMODAudioPath != "")
        {
            if (RuntimeManager.StudioSystem.getEvent(clientObjComp.FMODAudioPath + "_" + _audioItem.ToLower(), out eventDescription) == FMOD.RESULT.OK)
            {
                eventDescription.getPath(out string eventPath);
                PlaySoundAtLoc(eventPath, _durationSecs, _backupAudioItem, _playOnLocalPlayer, _soundParameters);
                return;
            }
        }
        Debug.Log("[ClientObject::PlaySoundWithIdentifierAtLoc] Attempted to play sound without identifier client id: " + clientObjComp.ClientId + " DisplayName: " + displayName);
    }

    /// <summary>
    /// If an instance of the resolved event is already tracked, only its parameters are updated,
    /// and when no parameters are given it returns without doing anything. If none is tracked, a
    /// new instance starts. If the event does not exist, nothing happens.
    /// </summary>
    public void UpdateSound(string _audioItem, bool _prependIdentifier, float _durationSecs = 0, string _backupAudioItem = "", bool _playOnLocalPlayer = false, Dictionary<string, float> _soundParameters = null)
    {
        FMOD.Studio.EventDescription eventDescription;
        string eventPath2;
        string eventPath1;

        if (_prependIdentifier)
            eventPath1 = clientObjComp.FMODAudioPath + "_" + _audioItem.ToLower();
        else
            eventPath1 = _audioItem;

        if (RuntimeManager.StudioSystem.getEvent(eventPath1, out eventDescription) == FMOD.RESULT.OK)
        {
            foreach (FMOD.Studio.EventInstance fmodEvent in fmodEvents)
            {
                fmodEvent.getDescription(out eventDescription);
                eventDescription.getPath(out eventPath2);

                if (eventPath2 == eventPath1)
                {
                    if (_soundParameters != null)
                    {
                        foreach (KeyValuePair<string, float> parameter in _soundParameters)
                        {
                            fmodEvent.setParameterByName(parameter.Key, parameter.Value);
                        }
                        return;
                    }
                    return;
                }
            }
            PlaySoundAtLoc(eventPath1, _durationSecs, _backupAudioItem, _playOnLocalPlayer, _soundParameters);
        }
    }

    /// <summary>
    /// Stops only the first tracked instance whose path matches. It removes the instance before
    /// stopping it and returns at once, so the foreach never continues over the changed list.
    /// </summary>
    public void StopSound(string _audioItem, bool _prependIdentifier, float _fadeDelay)
    {
        FMOD.Studio.EventDescription eventDescription;
        string eventPath;

        if (_prependIdentifier)
            eventPath = clientObjComp.FMODAudioPath + "_" + _audioItem.ToLower();
        else
            eventPath = _audioItem;

        if (RuntimeManager.StudioSystem.getEvent(eventPath, out eventDescription) == FMOD.RESULT.OK)
        {
            foreach (FMOD.Studio.EventInstance fmodEvent in fmodEvents)
            {
                fmodEvent.getDescription(out eventDescription);
                eventDescription.getPath(out string eventPath2);

                if (eventPath2 == eventPath)
                {
                    fmodEvents.Remove(fmodEvent);

                    RuntimeManager.DetachInstanceFromGameObject(fmodEvent);
                    fmodEvent.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                    fmodEvent.release();
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Releases at most one stopped instance per call. It returns right after Remove so the
    /// enumeration is not resumed, which means repeated calls drain stopped instances one at a
    /// time.
    /// </summary>
    public void ReleaseStoppedEvents()
    {
        foreach (FMOD.Studio.EventInstance fmodEvent in fmodEvents)
        {
            fmodEvent.getPlaybackState(out FMOD.Studio.PLAYBACK_STATE state);

            if (state == FMOD.Studio.PLAYBACK_STATE.STOPPED)
            {
                if (fmodEvents != null)
                    fmodEvents.Remove(fmodEvent);

                RuntimeManager.DetachInstanceFromGameObject(fmodEvent);
                fmodEvent.release();
                return;
            }
        }
    }

    #endregion

    #region Property Accessors

    /// <summary>
    /// Sets an object property.
    /// </summary>
    /// <param name="_propertyName">Property name to set.</param>
    /// <param name="_value">Property value to set.</param>
    public void SetObjectProperty(string _propertyName, object _value)
    {
        // Adds or overwrites the value without notifying listeners or refreshing shaders;
        // OnObjectPropertyChanged is a separate call.
        objectProperties[_propertyName] = _value;
    }

    /// <summary>
    /// Gets an object property; if it does not exist, null is returned.
    /// </summary>
    /// <returns></returns>
    /// <param name="_propertyName">Property name to get.</param>
    public object GetObjectProperty(string _propertyName)
    {
        if (objectProperties.ContainsKey(_propertyName))
            return objectProperties[_propertyName];
        else
            return null;
    }

    /// <summary>
    /// Gets an object property; if it does not exist, the default value is returned.
    /// </summary>
    /// <returns></returns>
    /// <param name="_propertyName">Property name to get.</param>
    public T GetObjectProperty<T>(string _propertyName)
    {
        // The cast unboxes, so the requested type must match the stored one exactly. For example,
        // a stored double read as int throws InvalidCastException. Missing keys give 0, false or
        // null.
        if (objectProperties.ContainsKey(_propertyName))
            return (T)objectProperties[_propertyName];
        else
            return default(T);
    }

    /// <summary>
    /// Also true for a key whose stored value is null.
    /// </summary>
    public bool HasObjectProperty(string _propertyName)
    {
        if (!objectProperties.ContainsKey(_propertyName))
            return false;

        return true;
    }

    /// <summary>
    /// Null when the object has no EquipSlot property.
    /// </summary>
    public string GetEquipSlot()
    {
        return GetObjectProperty<string>("EquipSlot");
    }

    /// <summary>
    /// Only stores the name; an open tooltip shows it only after the next UpdateTooltip.
    /// </summary>
    public virtual void SetDisplayName(string _displayName)
    {
        displayName = _displayName;
    }

    #endregion

    #region Shader Properties

    /// <summary>
    /// Applies cloak shader swaps, colour, hue and picker colour to every material slot of the
    /// given renderers, using per-slot property blocks so shared materials keep their asset
    /// colours.
    /// </summary>
    protected void ProcessChildMaterials(IEnumerable<Renderer> _childRenderComps,
        Color _newColor, Color _pickerColor, int _newHue, bool _isCloaked)
    {
        // An opted-out object gets nothing from this method, not even picker colours.
        if (ClientObjComp.PreventHueChange)
            return;

        // An alpha below 1 is handled as a cloak, so translucent colours also use the cloaked
        // shader.
        bool cloaked = _isCloaked || _newColor.a < 1f;

        foreach (Renderer mesh in _childRenderComps)
        {
            // Renderers on the world-particles layer are left completely untouched.
            if (mesh.gameObject.layer != UnityUtil.WorldParticlesLayer)
            {
                bool cloakedRender = false;
                Shader[] oldShaders = null;

                // Three cases: entering cloak with no saved entry allocates a slot array and
                // swaps; leaving cloak with a saved entry restores; anything else leaves shaders
                // as they are. For example, a second cloaked refresh finds the key and does not
                // swap again.
                if (cloaked && !defaultShaders.ContainsKey(mesh.GetInstanceID()))
                {
                    oldShaders = new Shader[mesh.materials.Length];
                    defaultShaders[mesh.GetInstanceID()] = oldShaders;
                    cloakedRender = true;
                }
                else if (!cloaked && defaultShaders.ContainsKey(mesh.GetInstanceID()))
                {
                    oldShaders = defaultShaders[mesh.GetInstanceID()];
                    cloakedRender = true;
                }

                // DoNotColor skips colour and hue for the whole renderer, but cloak swaps and the
                // picker colour still apply.
                HueSettings hueOptions = mesh.GetComponent<HueSettings>();
                bool doNotColorMesh = (hueOptions != null && hueOptions.DoNotColor);

                int count = 0;
                for (int i = 0, l = mesh.sharedMaterials.Length; i < l; i++)
                {
                    // A fresh block is filled from the renderer's current block for slot i before
                    // writing, so properties not set here keep their earlier values.
                    MaterialPropertyBlock matPropBlock = new MaterialPropertyBlock();

                    Material material = mesh.sharedMaterials[i];

                    // Handle cloaking
                    if (cloakedRender)
                    {
                        // Slots with non-cloakable shaders keep null in the saved array, so the
                        // restore branch skips them.
                        if (cloaked && cloakableShaders.Contains(material.shader.name))
                        {
                            oldShaders[count] = material.shader;
                            // The shader is set on the shared material, so the change reaches
                            // every renderer that uses that material.
                            material.shader = clientObjComp.CloakedShader;
                        }
                        else if (!cloaked && oldShaders[count] != null)
                        {
                            material.shader = oldShaders[count];
                        }
                    }

                    // Handle coloring
                    mesh.GetPropertyBlock(matPropBlock, i);
                    if (!doNotColorMesh)
                    {
                        // Per-slot opt-out: DoNotColorMaterials[count] set to true keeps that
                        // slot's _Color, and a shorter or null array colours every slot.
                        if ((hueOptions == null || !(hueOptions.DoNotColorMaterials != null && hueOptions.DoNotColorMaterials.Length > count && hueOptions.DoNotColorMaterials[count]))
                            && material != null)
                        {
                            matPropBlock.SetColor("_Color", _newColor);
                        }

                        // Hue is applied only while uncloaked. A non-zero hue moves cloakable
                        // shaders to the hue shader with the table in the block, and an existing
                        // hue shader gets the table on its material. _Hue is written even when it
                        // is 0.
                        if (!cloaked)
                        {
                            if (_newHue != 0 && material != null && material.shader.name != "Custom/Diffuse-Hue" && cloakableShaders.Contains(material.shader.name))
                            {
                                material.shader = UnityUtil.HueShader;
                                matPropBlock.SetTexture("_HueTable", UnityUtil.HueTable);
                            }
                            else if (material != null && material.shader.name == "Custom/Diffuse-Hue")
                            {
                                material.SetTexture("_HueTable", UnityUtil.HueTable);
                            }

                            if (material != null)
                            {
                                matPropBlock.SetInt("_Hue", _newHue);
                            }
                        }
                    }

                    // Handle picker colors
                    matPropBlock.SetColor("_PickerColor", _pickerColor);

                    mesh.SetPropertyBlock(matPropBlock, i);
                    count++;
                }

                // The saved shaders are dropped after a restore, so the next cloak saves the
                // current shaders again.
                if (cloakedRender && !cloaked)
                    defaultShaders.Remove(mesh.GetInstanceID());
            }
        }
    }

    /// <summary>
    /// Updates the color or hue of the object with new information.
    /// </summary>
    public virtual void RefreshShaderProperties()
    {
        // Prunes destroyed renderers before use. If the cache is null, a temporary list is built
        // for this call and not stored.
        RemoveDestroyedRenderers();
        var renderComps = (renderCompCache != null) ? renderCompCache : new List<Renderer>(transform.GetComponentsInChildren<Renderer>());
        
        // The cloak decision uses the base colour's alpha, while ShaderColor takes RGB and alpha
        // from the override colour when one is set. doNotTransparent then cancels cloaking
        // entirely.
        bool cloaked = isCloaked || Color.a < 1f;

        if (clientObjComp.doNotTransparent)
            cloaked = false;

        ProcessChildMaterials(renderComps, ShaderColor, PickerColor, hue, cloaked);

        // An equipped object is also drawn through its wearer, so the mobile is asked to refresh
        // its copy of this item.
        if (IsEquipped)
        {
            MobileInstance containerInst = ClientObjectManager.Instance.GetMobileObjectById(ContainerId);
            if (containerInst != null)
                containerInst.RefreshEquippedObject(ObjectId);
        }
    }

    /// <summary>
    /// Iterates a snapshot from ToList so entries can be removed during the loop. Equals(null)
    /// relies on Unity's object equality, which is true for destroyed objects.
    /// </summary>
    protected void RemoveDestroyedRenderers()
    {
        if (renderCompCache == null)
            return;

        foreach(var renderer in renderCompCache.ToList())
        {
            if (renderer.Equals(null))
            {
                renderCompCache.Remove(renderer);
            }
        }
    }

    protected void RefreshRendererCache()
    {
        // GetComponentsInChildren skips inactive objects by default, so renderers on deactivated
        // children are not cached.
        renderCompCache = new List<Renderer>(transform.GetComponentsInChildren<Renderer>());
    }

    #endregion

    #region OverheadPanel

    protected void InitOverheadPanel()
    {
        if (overheadPanel == null)
        {
            // Created only once; later calls keep the existing panel.
            overheadPanel = OverheadPanel.CreateOverheadPanel(this, OverheadAnchor);
        }
    }

    public void ReleaseOverheadPanel()
    {
        if (overheadPanel != null)
        {
            // Returned through the pool controller, and the reference is cleared so the next
            // InitOverheadPanel creates a new panel.
            ObjectPoolController.Destroy(overheadPanel.gameObject);
            overheadPanel = null;
        }
    }
    #endregion

    #region Highlight

    /// <summary>
    /// Glow needs interaction enabled, an eligible object and a reason. An object is eligible if it
    /// is a mobile, has Weight other than -1, or has a Buy, Attack or Interact interaction; a
    /// missing Weight reads as 0 and so counts. The reasons are an override, hover or being
    /// targeted. Otherwise any Highlighter is removed.
    /// </summary>
    public virtual void UpdateGlow()
    {
        bool showTargettedGlow = isTargetted;
        bool isMobile = this as MobileInstance != null;
        string interaction = HasObjectProperty("DefaultInteraction") ? GetObjectProperty<string>("DefaultInteraction") : "Use";

        if (!InteractionDisabled && (isMobile || Weight != -1 || interaction == "Buy" || interaction == "Attack" || interaction == "Interact") &&
             (glowOveridden || (IsMouseOver) || (
                       showTargettedGlow)))
        {
            Color glowColor = GlowColor;
            bool shouldPulse = (glowOveridden && glowPulsing);

            Highlighter hl = GetComponent<Highlighter>();
            if (hl == null)
            {
                // A new Highlighter is configured here and the method returns, so the transition
                // checks below apply only to an existing one.
                hl = gameObject.AddComponent<Highlighter>();
                if(shouldPulse)
                    hl.FlashingOn(glowColor, new Color(glowColor.r, glowColor.g, glowColor.b, 0.0f), 0.5f);
                else
                    hl.ConstantOn(glowColor, 0.25f);

                return;
            }
            
            // Transitions: steady to pulse starts flashing; pulse to steady stops flashing and
            // shows steady glow at once; otherwise only a changed colour is pushed. Each flash
            // fades from the glow colour to the same colour at alpha 0 using 0.5.
            if (shouldPulse && !hl.IsFlashing)
            {
                hl.ConstantOffImmediate();
                hl.FlashingOn(glowColor, new Color(glowColor.r, glowColor.g, glowColor.b, 0.0f), 0.5f);
                return;
            }
            else if (!shouldPulse && hl.IsFlashing)
            {
                hl.FlashingOff();
                hl.ConstantOnImmediate(glowColor);
                return;
            }
            else if (shouldPulse && glowColor != hl.GlowColor)
            {
                hl.FlashingParams(glowColor, new Color(glowColor.r, glowColor.g, glowColor.b, 0.0f), 0.5f);
                return;
            }
            else if (glowColor != hl.GlowColor)
            {
                hl.ConstantParams(glowColor);
                return;
            }
        }
        else
        {
            Highlighter hl = GetComponent<Highlighter>();
            if (hl != null)
            {
                Destroy(hl);
            }
        }
    }

    public List<Renderer> GetRenderCompCache()
    {
        // Returns the live list rather than a copy, so changes made by callers alter the cache
        // itself.
        return renderCompCache;
    }

    #endregion

    #region Mouse Events

    /// <summary>
    /// Called when the mouse enters the object.
    /// </summary>
    public virtual void HandleMouseEnter()
    {
        // The coroutine's first step is a wait, so IsMouseOver is already true by the time the
        // delayed check runs.
        tooltipDelayRoutine = StartCoroutine(UpdateTooltipDelay());
        IsMouseOver = true;
        UpdateGlow();
    }

    /// <summary>
    /// Displays tooltip after short delay of hovering
    /// </summary>
    protected IEnumerator UpdateTooltipDelay()
    {
        // Mobiles wait 1 second and other objects 0.5 seconds; if the mouse has left by then,
        // nothing is shown.
        bool isMobile = this as MobileInstance != null;
        yield return new WaitForSeconds(isMobile ? 1f : 0.5f);
        if (IsMouseOver)
            UpdateTooltip();
    }

    /// <summary>
    /// Called when the mouse exits the object.
    /// </summary>
    public virtual void HandleMouseExit()
    {
        // Clears any tooltip and cancels a pending delayed one, so leaving quickly never shows it.
        Tooltip.ShowText("", "");
        if (tooltipDelayRoutine != null)
        {
            StopCoroutine(tooltipDelayRoutine);
            tooltipDelayRoutine = null;
        }
        IsMouseOver = false;
        UpdateGlow();
    }

    /// <summary>
    /// Called when the mouse clicks the object.  Figures out what type of click is taking place, double click or single.
    /// </summary>
    public virtual void HandleClick()
    {
        //use an object to target with request
        if (InputController.Instance.CurTargetRequestType == InputController.TargetRequestType.ServerAnyObj || InputController.Instance.CurTargetRequestType == InputController.TargetRequestType.ServerDynObj)
        {
            // Server target requests for any object or a dynamic object are answered with this
            // object instead of acting on it.
            InputController.Instance.HandleTargetResponse(clientObjComp);
        }
        //drop carried item
        else
        {
            DynamicObject carriedObj = ClientObjectManager.Instance.GetCarriedObject();
            if (carriedObj != null)
            {
                // While carrying something, a click drops the carried object onto this object's id
                // with a zero offset.
                GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendRequestDrop(carriedObj.ObjectId, Vector3.zero, ObjectId, false);
            }
            else if (CanDoubleClick())
            {
                // Example: a single click at t=10.0 records lastClick. A click at t=10.3 is 0.3
                // seconds later and unconsumed, so it becomes a double click and is marked
                // handled. A click at t=10.4 is then a new single click.
                lastClickHandled = true;
                DoDoubleClickAction();
            }
            else
            {
                lastClickHandled = false;
                lastClick = Time.time;
                // Left Alt held during a single click marks it as secondary, which DoClickAction
                // uses for loot-all and secondary pathing.
                bool isSecondaryClick = Input.GetKey(KeyCode.LeftAlt);
                DoClickAction(isSecondaryClick);
            }
        }
    }

    /// <summary>
    /// Determines whether or not the double-click window being valid.
    /// </summary>
    /// <returns>
    /// True if this click took place in the double-click window and is
    /// considered a double-click.  False if the client should interpret
    /// this click as a single-click.
    /// </returns>
    public bool CanDoubleClick()
    {
        // lastClick starts at 0, so a first click before Time.time reaches 0.5 also counts as a
        // double click.
        return !lastClickHandled && Time.time - lastClick < doubleClickSpeed;
    }

    /// <summary>
    /// Called when the mouse releases a button.  Handles the left mouse button, and the right mouse button in the WASD control scheme.
    /// </summary>
    public virtual void HandleMouseUp()
    {
        // Touch id -1 is the left button: with Alt held in the default scheme it opens the context
        // menu, otherwise it clicks. Id -2 is the right button, and it opens the menu only in the
        // WASD scheme.
        if (UICamera.currentTouchID == -1)
        {
            if(InputController.Instance.CurControlScheme == InputController.MouseControlScheme.Default && Input.GetKey(KeyCode.LeftAlt))
                HandleMouseAltClick();
            else
                HandleClick();
        }
        else if (UICamera.currentTouchID == -2 && InputController.Instance.CurControlScheme == InputController.MouseControlScheme.WASD)
        {
            HandleMouseAltClick();
        }
    }

    #endregion

    #region Interaction
    /// <summary>
    /// Handles the single-click behavior.
    /// </summary>
    public virtual void DoClickAction(bool isSecondaryClick)
    {
        // Any pending target request is answered first. After that, only objects directly in the
        // world act; contained items do nothing on a single click.
        if (InputController.Instance.CurTargetRequestType != InputController.TargetRequestType.None)
            InputController.Instance.HandleTargetResponse(clientObjComp);
        else if (ContainerId == 0)
        {
            bool inInteractRange = GameObjectSingleton<ApplicationController>.Instance.Player.IsInInteractRange(clientObjComp);
            // Attack always fires, and pathing toward the target is added only when the server
            // allows mobile-target pathing and the player is out of range.
            if(DefaultInteraction == "Attack")
            {
                GameObjectSingleton<ApplicationController>.Instance.Player.AttackObject(this);

                if(GameObjectSingleton<ApplicationController>.Instance.Player.ServerAllowPathFinding && (InputController.Instance.PathfindingEnabled || GameObjectSingleton<ApplicationController>.Instance.Player.ServerForceEnablePathfinding)
                    && GameObjectSingleton<ApplicationController>.Instance.Player.ServerAllowPathFindToMobileTarget && !inInteractRange)
                {
                    GameObjectSingleton<ApplicationController>.Instance.Player.SetPathObject(clientObjComp, LocalPlayer.InteractType.None);
                }
            }
            else if (DefaultInteraction == "ShowInteractionMenu")
            {
                GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendRequestContextMenu(ObjectId);
            }
            else if (GameObjectSingleton<ApplicationController>.Instance.Player.ServerAllowPathFinding
                && (InputController.Instance.PathfindingEnabled || GameObjectSingleton<ApplicationController>.Instance.Player.ServerForceEnablePathfinding)
                && !inInteractRange)
            {
                // Mobiles are not pathed to unless the server allows it, and in that case the
                // click does nothing at all.
                if (this as MobileInstance && !GameObjectSingleton<ApplicationController>.Instance.Player.ServerAllowPathFindToMobileTarget)
                    return;

                InputController.Instance.PlaySurfaceClickEffect(transform.position);

                GameObjectSingleton<ApplicationController>.Instance.Player.SetPathObject(clientObjComp, isSecondaryClick ? LocalPlayer.InteractType.Secondary : LocalPlayer.InteractType.Primary);
            }
            else
            {
                // In range, an Alt-click on a world container sends "lootall <id>", and a click on
                // a living mobile makes it the current target. Other in-range objects do nothing
                // on a single click.
                if (isSecondaryClick && ContainerId == 0 && IsContainer())
                {
                    GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("lootall " + ObjectId, 0);
                }
                else if (this as MobileInstance && !(this as MobileInstance).IsDead)
                {
                    InputController.Instance.SetCurrentTarget(this);
                }
            }
        }
    }

    /// <summary>
    /// Handles the double-click behavior.
    /// </summary>
    public virtual void DoDoubleClickAction()
    {
        // Sends the default interaction for this object; for example, id 42 with no
        // DefaultInteraction sends "use 42 Use".
        GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("use " + ObjectId + " " + DefaultInteraction);
    }

    /// <summary>
    /// Handles the alt+click behavior.
    /// </summary>
    public virtual void HandleMouseAltClick()
    {
        GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendRequestContextMenu(ObjectId);
    }
    #endregion

    #region Other

    public virtual string GetTooltip()
    {
        // This can be overridden in subclases to provide specific text.
        var tooltip = "";

        // Example: Capacity 20, NumItems 3, TooltipString "Sturdy" and Weight 2.7 give "Contains:
        // 3 / 20 Items\nSturdy\n\nWeight: 2" after trimming. The int casts truncate, so 2.7 shows
        // as 2.
        if (objectProperties.ContainsKey("Capacity") && GetObjectProperty<double>("Capacity") != 0 && objectProperties.ContainsKey("NumItems"))
        {
            tooltip += "Contains: " + (int)GetObjectProperty<double>("NumItems") + " / " + (int)GetObjectProperty<double>("Capacity") +
                       " Items\n";
        }

        if (objectProperties.ContainsKey("TooltipString") && (string)objectProperties["TooltipString"] != "")
            tooltip += GetObjectProperty<string>("TooltipString") + "\n";
        if (objectProperties.ContainsKey("Weight") && GetObjectProperty<double>("Weight") != -1)
            tooltip += "\nWeight: " + ((int)GetObjectProperty<double>("Weight")) + "\n";

        //gets rid of ending lines that may exist
        tooltip = tooltip.TrimEnd('\n', '\r');

        return tooltip;
    }

    /// <summary>
    /// Refreshes the tooltip, typically when it's open already.
    /// </summary>
    public void RefreshTooltip()
    {
        // Refreshes only when the tooltip currently shown uses this object's "Object<id>" key.
        if (Tooltip.CurId == "Object" + ObjectId)
        {
            UpdateTooltip();
        }
    }

    protected virtual Tooltip.KeyHint[] GetKeyHints()
    {
        List<Tooltip.KeyHint> keyHints = new List<Tooltip.KeyHint>();

        // The left-click hint says Pick Up for contained or weighted objects, Interaction Menu
        // when that is the default, and otherwise the default interaction's name.
        if (ContainerId != 0 || Weight != -1)
        {
            keyHints.Add(Tooltip.KeyHint.MouseHint(0, "Pick Up"));
        }

        else if (DefaultInteraction == "ShowInteractionMenu")
        {
            keyHints.Add(Tooltip.KeyHint.MouseHint(0, "Interaction Menu"));
        }
        else
        {
            keyHints.Add(Tooltip.KeyHint.MouseHint(0, DefaultInteraction));
        }

        // The menu hint mirrors HandleMouseUp: right mouse in WASD, and Alt plus left mouse
        // otherwise. It is omitted when left-click already opens the menu.
        if (DefaultInteraction != "ShowInteractionMenu")
        {
            if (InputController.Instance.CurControlScheme == InputController.MouseControlScheme.WASD)
                keyHints.Add(Tooltip.KeyHint.MouseHint(1, "Interaction Menu"));
            else
                keyHints.Add(Tooltip.KeyHint.MouseHint(0, "(Hold Alt) Interaction Menu"));
        }

                return keyHints.ToArray();
    }

    /// <summary>
    /// Generates the tooltip.
    /// </summary>
    protected void UpdateTooltip()
    {
        // Objects that disallow interaction show no tooltip at all.
        if (InteractionDisabled)
        {
            return;
        }

        string tooltip = GetTooltip();

        // Nameless objects show only non-empty body text, keyed "Object<id>" so RefreshTooltip can
        // find it again; named objects use the item layout with the name as the title.
        if (displayName == null || displayName == "")
        {
            if (tooltip != "")
            {
                Tooltip.ShowText(tooltip, "Object" + ObjectId, GetKeyHints());
                return;
            }
            return;
        }

        if (displayName != null && displayName != "")
        {
            // Show the info on the tooltip system
            Tooltip.ShowItemText(displayName, tooltip, GetKeyHints());
        }
    }

    public bool IsOffScreen()
    {
        // Having no main camera counts as off screen. Otherwise the screen-space x and y are
        // compared with the pixel bounds.
        if (Camera.main == null)
            return true;

        var pos = Camera.main.WorldToScreenPoint(this.transform.position);
        return pos.x < 0 || pos.x > Screen.width || pos.y < 0 || pos.y > Screen.height;
    }

    public void PlayEffect(string _effect, float durationSecs = 0, string effectArgs = null)
    {
        // Equipped items play effects through their wearer. Items inside an unequipped container
        // get no effect, and world objects spawn it here.
        if (IsEquipped)
        {
            MobileInstance containerInst = ClientObjectManager.Instance.GetMobileObjectById(ContainerId);
            if (containerInst != null)
                containerInst.PlayEquipmentEffect(ObjectId, _effect, durationSecs, effectArgs);
        }
        else if (ContainerId == 0)
        {
            Transform targetTransform = GetEffectHitPoint(transform, UnityUtil.ExtractEffectArg(effectArgs, "Bone"));

            int wispIndex;
            // Missing or non-numeric WispIndex arguments fail TryParse, which leaves wispIndex at
            // -1 and keeps the bone or hit-point target.
            if (int.TryParse(UnityUtil.ExtractEffectArg(effectArgs, "WispIndex"), out wispIndex))
            {
                WispEffect we = GetComponentInChildren<WispEffect>();
                if (we == null)
                    we = WispEffect.InstantiateWispEffect(this);

                targetTransform = we.GetTransformAtWispIndex(wispIndex);
            }
            else wispIndex = -1;

            if (targetTransform != null)
            {
                GameObject effectGameObj = ClientObjectManager.Instance.InstantiateEffect(_effect);
                if (effectGameObj == null)
                {
                    Debug.LogError("Effect does not exist in effect library (On ClientObjectManager): " + _effect);
                    return;
                }

                AutoDestroyParticle autoDestroy = effectGameObj.GetComponent<AutoDestroyParticle>();
                // Every effect is given an AutoDestroyParticle, so StopEffect can fade it out. A
                // zero duration keeps the component's own lifetime.
                if (autoDestroy == null)
                    autoDestroy = effectGameObj.AddComponent<AutoDestroyParticle>();

                if (durationSecs != 0)
                {
                    autoDestroy.Lifetime = durationSecs;
                }

                // The name is what StopEffect matches on. EffectId wins over "WispEffect<n>", and
                // that in turn wins over the effect name.
                if (wispIndex != -1)
                    effectGameObj.name = "WispEffect" + wispIndex;
                else
                    effectGameObj.name = _effect;

                string effectId = UnityUtil.ExtractEffectArg(effectArgs, "EffectId");
                if (!string.IsNullOrEmpty(effectId))
                    effectGameObj.name = effectId;

                // Client Side Effect Spell Extension
                string radiusArg = UnityUtil.ExtractEffectArg(effectArgs, "Radius");
                if (radiusArg != null)
                {
                    // Parsed with the invariant culture, so "1.5" means 1.5 in every locale.
                    // Radius 3 gives scale (3, 2, 3).
                    float radius = float.Parse(radiusArg, CultureInfo.InvariantCulture);
                    effectGameObj.transform.localScale = new Vector3(radius, 2.0f, radius);
                }

                // Applied after Radius, so when both arguments are given, Scale replaces the
                // radius scale.
                string scaleArg = UnityUtil.ExtractEffectArg(effectArgs, "Scale");
                if (scaleArg != null)
                {
                    float scale = float.Parse(scaleArg, CultureInfo.InvariantCulture);
                    effectGameObj.transform.localScale = new Vector3(scale, scale, scale);
                }

                // The effect is reparented to the target transform and its local position and
                // rotation are zeroed, so it sits exactly on that point.
                effectGameObj.transform.parent = targetTransform;
                effectGameObj.transform.localPosition = Vector3.zero;
                effectGameObj.transform.localRotation = Quaternion.Euler(Vector3.zero);
                effectGameObj.SendMessage("InitEffect", effectArgs, UnityEngine.SendMessageOptions.DontRequireReceiver);

                effectObjs.Add(effectGameObj.transform);
            }
        }
    }

    public virtual void SetTargetted(bool _isTargetted)
    {
        // UpdateGlow picks up the new state at once, and GlowColor turns red for targets while the
        // player is in combat.
        isTargetted = _isTargetted;
        UpdateGlow();
    }

    public void StopEffect(string _effect, float _destroyDelay)
    {
        if (IsEquipped)
        {
            MobileInstance containerInst = ClientObjectManager.Instance.GetMobileObjectById(ContainerId);
            if (containerInst != null)
                containerInst.StopEquipmentEffect(ObjectId, _effect, _destroyDelay);
        }
        else
        {
            // Every effect whose name matches is stopped: with an AutoDestroyParticle it fades
            // after the delay, otherwise it is destroyed immediately. Entries are pruned here only
            // once they have actually been destroyed.
            effectObjs.RemoveAll(item => item == null); // no longer existing effects should be removed

            foreach (Transform curEffectTransform in effectObjs)
            {
                if (curEffectTransform.name == _effect)
                {
                    AutoDestroyParticle autoDestroy = curEffectTransform.GetComponentInChildren<AutoDestroyParticle>();
                    if (autoDestroy != null)
                        autoDestroy.KillEffect(_destroyDelay);
                    else
                        Destroy(curEffectTransform.gameObject);
                }
            }
        }
    }

    public virtual Transform GetEffectHitPoint(Transform _source, string _boneArg = null)
    {
        // "Ground" uses or creates an EffectGroundPoint child at the local origin. Any other bone
        // name is searched through the hierarchy, and when it is not found the method falls back
        // to the hit points.
        if (_boneArg != null && _boneArg != "")
        {
            if (_boneArg == "Ground")
            {
                var groundTrans = transform.Find("EffectGroundPoint");
                if (groundTrans == null)
                {
                    groundTrans = new GameObject("EffectGroundPoint").transform;
                    groundTrans.parent = transform;

                    groundTrans.localPosition = new Vector3(0f, 0f, 0f);
                    groundTrans.rotation = new Quaternion();
                }
                return groundTrans;
            }

            Transform transformInHierarchy = UnityUtil.SearchHierarchyForTransform(transform, _boneArg);
            if (transformInHierarchy)
                return transformInHierarchy;
        }

        List<Transform> effectHitPosTransforms = new List<Transform>();
        foreach (Transform child in transform)
        {
            if (child.name == "EffectHitPoint")
            {
                effectHitPosTransforms.Add(child);
            }
        }

        if (effectHitPosTransforms.Count > 0)
        {
            // The integer Random.Range excludes its upper bound, so the index is between 0 and
            // Count - 1 among the direct children named EffectHitPoint.
            return effectHitPosTransforms[Random.Range(0, effectHitPosTransforms.Count)];
        }
        else
        {
            // With no hit point present, one is created 1 unit above the origin and reused on
            // later calls.
            GameObject newEffectTransform = new GameObject("EffectHitPoint");
            newEffectTransform.transform.parent = transform;
            newEffectTransform.transform.localPosition = new Vector3(0, 1f, 0);
            newEffectTransform.transform.rotation = new Quaternion();
            return newEffectTransform.transform;
        }
    }

    public virtual void UpdateScale(Vec3 newScale)
    {
        // The scale is applied to contained objects and to objects without an InventoryObject.
        // Because Initialize resets ContainerId to 0 before calling this, a world object with an
        // InventoryObject keeps its prefab scale.
        if (ContainerId != 0 || GetComponent<InventoryObject>() == null)
        {
            transform.localScale = UnityUtil.CreateFromVec3(newScale);
        }
    }

    #endregion
}

/*
 * Mirrors server-driven world objects on the client: create, destroy and update messages become
 * pooled or instantiated GameObjects, tracked by server id and in mobile, object and world lists,
 * with their collision copied into a CollisionPathMap. ProcessObjectUpdates is the entry point;
 * Update then drains the create and destroy queues about a tenth per frame. It holds back
 * component updates until the object's create has run, then sends each to a per-entity-type
 * handler. Permanent map objects register separately, with bounds cached per client id and visual
 * states replayed whichever arrives first. Prefab lookup and effect spawning also live here.
 */
using UnityEngine;
using ShardsMessages.RegionToClient;
using System.Collections;
using ShardsXML;
using System.Xml;
using System.Xml.Serialization;
using ShardsXML.SeedObject;
using System.IO;
using System.Collections.Generic;
using CoreUtil;
using CoreUtil.ShardEngineMath;
using System.Linq;
using System.Globalization;

/// <summary>
/// MonoBehaviour expected once per scene; other classes reach it through the static Instance
/// property, and several methods here also call Instance rather than this.
/// </summary>
public class ClientObjectManager : MonoBehaviour
{
    private static ClientObjectManager instance = null;
    /// <summary>
    /// The first access runs FindObjectOfType and caches the result. If no manager exists yet, the
    /// getter returns null and searches again on the next access.
    /// </summary>
    public static ClientObjectManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<ClientObjectManager>();
            }
            return instance;
        }
    }

    /// <summary>
    /// Keyed by ClientObject.PermanentId and filled by AddPermanentObject. Objects whose
    /// PermanentId is 0 never enter it, and a second object with an id already present is rejected
    /// with an error.
    /// </summary>
    [HideInInspector]
    public Dictionary<int, ClientObject> PermanentObjectLookup = new Dictionary<int, ClientObject>();
    /// <summary>
    /// Built in Start and keyed by the exact runtime type of a ComponentEntity.
    /// ProcessComponentUpdates silently skips entities whose type has no entry, so a subclass of a
    /// listed type gets no handler.
    /// </summary>
    Dictionary<System.Type, System.Action<DynamicObject, ComponentEntity>> componentUpdateHandlers;

    /// <summary>
    /// Resources paths indexed by client id. An out-of-range id, or a null or empty entry, makes
    /// LoadClientObject return null.
    /// </summary>
    public string[] ClientObjectLibrary;
    public GameObject[] EffectsLibrary; //a prefab submitted here can be instantiated by the client using the submitted name string.
    public GameObject[] DecalsLibrary; // stripped version of effects lib for decals.
    /// <summary>
    /// Parallel to ClientObjectLibrary and filled on demand. Only client ids below this array's
    /// length are cached; higher ids are reloaded from Resources each time they are requested.
    /// </summary>
    public GameObject[] ClientObjectLibraryCache;
    
    /// <summary>
    /// Created in Start from the MapData extents when not assigned in the inspector, or created
    /// lazily by AddPermanentObject if still null then.
    /// </summary>
    public CollisionPathMap CollisionPathMap = null;

    /// <summary>
    /// Local position given to the next render scene root created under RenderScenes. Each new root
    /// moves it 100 units along x.
    /// </summary>
    Vector3 renderSceneOffset = Vector3.zero;
    [HideInInspector]
    public Transform RenderScenes;
    /// <summary>
    /// Maps server object id to its GameObject. A create writes the entry as its last step;
    /// DestroyObject removes it before the object is actually destroyed.
    /// </summary>
    Dictionary<ulong, GameObject> objectLibrary = new Dictionary<ulong, GameObject>();
    /// <summary>
    /// UPDATE messages for objects other than the local player. Update applies them once the
    /// object's create is neither queued nor loading.
    /// </summary>
    List<ObjectUpdateData> pendingUpdates = new List<ObjectUpdateData>();
    /// <summary>
    /// CREATE messages for non-local objects. Update drains them gradually; a DESTROY purges any
    /// entry with its id.
    /// </summary>
    Queue<ObjectUpdateData> pendingCreates = new Queue<ObjectUpdateData>();
    /// <summary>
    /// Objects already deactivated and flagged PendingDestroy, waiting for Update to destroy them
    /// or return them to the pool.
    /// </summary>
    Queue<GameObject> pendingDestroys = new Queue<GameObject>();
    /// <summary>
    /// Ids of creates still in pendingCreates. It is rebuilt each frame, and Update uses it only to
    /// hold back their updates.
    /// </summary>
    HashSet<ulong> pendingCreateIds = new HashSet<ulong>();
    /// <summary>
    /// Ids whose prefab is loading asynchronously in CreateObjectAsync. A DESTROY removes the id,
    /// which tells the coroutine to drop the create once loading ends.
    /// </summary>
    HashSet<ulong> loadingCreateIds = new HashSet<ulong>();

    /// <summary>
    /// Bundle name to its ClientObjectLibrary component, filled by InitializeCustomLibraries and
    /// read when a BaseEntity names a CustomAssetBundle.
    /// </summary>
    Dictionary<string, ClientObjectLibrary> customObjectLibraries = new Dictionary<string, ClientObjectLibrary>();

    /// <summary>
    /// Client id of the fallback prefab that LoadMissingObject loads when a requested prefab cannot
    /// be found.
    /// </summary>
    public static readonly int c_MISSING_OBJECT_ASSET_ID = 2329;

    /// <summary>
    /// Used only on the asynchronous path: CreateObjectAsync draws instances from it, and the
    /// destroy paths return objects that carry PoolGroupData.
    /// </summary>
    PoolContainer poolContainer = new PoolContainer(100);
    /// <summary>
    /// Chooses between immediate Instantiate/Destroy and the coroutine plus pooling path. Awake
    /// forces it to false, overriding any inspector value.
    /// </summary>
    public bool LoadObjectsSynchronously = false;

    [HideInInspector]
    public Transform CarrySlot;

    /// <summary>
    /// Every DynamicObject created by this manager goes into allObjects and allWorldObjects, and
    /// mobiles also go into allMobiles. UpdateObjectPosition takes objects out of allWorldObjects
    /// when they move into a container and puts them back when they return to the world.
    /// </summary>
    List<MobileInstance> allMobiles = new List<MobileInstance>();
    List<DynamicObject> allObjects = new List<DynamicObject>();
    List<DynamicObject> allWorldObjects = new List<DynamicObject>();
    
    public IEnumerable<MobileInstance> AllMobiles { get { return allMobiles; } }
    public IEnumerable<DynamicObject> AllObjects { get { return allObjects; } }
    public IEnumerable<DynamicObject> AllWorldObjects { get { return allWorldObjects; } }

    private BoxCollider movementCollider;

    private bool showNoDraws = false;
    public bool ShowNoDraws { get { return showNoDraws; } }

    /// <summary>
    /// Permanent id to current visual state index. It stays null until
    /// InitializePermanentObjectStates reads the map's permanent-object XML, and it lets
    /// AddPermanentObject replay a state for objects that register later.
    /// </summary>
    private Dictionary<uint, byte> currentPermanentObjectStates = null;

    /// <summary>
    /// Local collision bounds per client id. They are computed once, from the first permanent
    /// object of that client id that AddPermanentObject sees, and reused for every later object
    /// with the same id.
    /// </summary>
    private Dictionary<int, List<Rect3>> clientObjectCollisionBounds;

    private bool updateSurfacesScheduled = false;

    /// <summary>
    /// Set at the end of InitializePermanentObjectStates, even when the map had no permanent-object
    /// data.
    /// </summary>
    private bool permanentObjectsInitialized = false;
    public bool PermanentObjectsInitialized { get { return permanentObjectsInitialized; } }

    void Awake()
    {
        LoadObjectsSynchronously = false;
        // Created here so AddPermanentObject calls made before Start find a dictionary;
        // AddPermanentObject also recreates it if it is null.
        clientObjectCollisionBounds = new Dictionary<int, List<Rect3>>();
    }

    void Start()
    {
        // When MapData has no instance yet the map stays null here. LoadStaticCollisionData,
        // called from the coroutine below, then depends on an AddPermanentObject call having
        // created it.
        if (CollisionPathMap == null)
        {
            if (MapData.Instance != null) {
                CollisionPathMap = new CollisionPathMap(new Vec2(MapData.Instance.MapExtents.x, MapData.Instance.MapExtents.y));
            }
        }
        
        // Dispatch table for ProcessComponentUpdates. Entity types not listed here are ignored
        // when updates arrive.
        componentUpdateHandlers = new Dictionary<System.Type, System.Action<DynamicObject, ComponentEntity>>()
        {
          { typeof(BaseEntity), ProcessBaseUpdate },
          { typeof(MobileEntity), ProcessMobileUpdate },
          { typeof(CollisionEntity), ProcessCollisionUpdate },
          { typeof(SharedPropertyEntity), ProcessSharedPropertyUpdate },
          { typeof(WorldPositionEntity), ProcessWorldPositionUpdate },
          { typeof(MobilePositionEntity), ProcessMobilePositionUpdate },
          { typeof(ObjectStatsEntity), ProcessObjectStatsUpdate }
        };

        GameObject renderScenesObj = new GameObject();
        renderScenesObj.name = "RenderScenes";
        // Render scenes are kept 1000 units above the world origin, and each root created by
        // GetRenderSceneParent sits at an offset from this point.
        renderScenesObj.transform.position = new Vector3(0.0f, 1000.0f, 0.0f);
        RenderScenes = renderScenesObj.transform;

        GameObject carry = new GameObject();
        carry.name = "CarrySlot";
        carry.layer = UnityUtil.CarriedObjectLayer;
        CarrySlot = carry.transform;

        // The coroutine loads static collision and then, one frame end later, the custom object
        // libraries, so creates that arrive before then cannot resolve custom bundles.
        StartCoroutine(InitializeLocalStaticCollisionDataCoroutine());
    }

    /// <summary>
    /// LoadStaticCollisionData runs synchronously inside the coroutine. Only the custom-library
    /// step waits for the end of the frame.
    /// </summary>
    IEnumerator InitializeLocalStaticCollisionDataCoroutine() {
        Debug.Log("[ClientObjectManager::Start] Loading Static Collision.");
        LoadStaticCollisionData(GameObjectSingleton<ApplicationController>.Instance.MapName);

        yield return new WaitForEndOfFrame();

        InitializeCustomLibraries();
    }

    /// <summary>
    /// Runs in this order each frame: start a share of the queued creates, rebuild
    /// pendingCreateIds, destroy a share of the queued destroys, apply updates whose objects exist,
    /// then refresh surfaces.
    /// </summary>
    public void Update()
    {
        // Cleared every frame, so an id remains in the set only while its create is still in the
        // queue after this frame's dequeues.
        pendingCreateIds.Clear();

        int createsQueued = pendingCreates.Count;
        if(createsQueued > 0)
        {
            // The batch is a tenth of the queue, rounded up. For example, 25 queued gives
            // ceil(2.5) = 3 this frame, then ceil(2.2) = 3 the next, and a single queued item
            // still gets 1, so the queue always empties.
            int createCount = (int)Mathf.Ceil((float)createsQueued / 10.0f);
            for (int i = createCount; i > 0; i--)
            {
                ObjectUpdateData updateData = pendingCreates.Dequeue();
                if (LoadObjectsSynchronously)
                {
                    CreateObject(updateData.ObjectId, updateData.AttachedUser, updateData.ComponentEntities);
                }
                else
                {
                    StartCoroutine(CreateObjectAsync(updateData.ObjectId, updateData.AttachedUser, updateData.ComponentEntities));
                }
            }

            // It is filled after the dequeue loop, so objects started this frame are not in it.
            // Updates for objects still queued are held back, and loadingCreateIds holds back
            // those whose prefab still loads.
            foreach(ObjectUpdateData updateData in pendingCreates)
            {
                pendingCreateIds.Add(updateData.ObjectId);
            }
        }

        int destroysQueued = pendingDestroys.Count;
        if (destroysQueued > 0)
        {
            // The same one-tenth, rounded-up batch as for creates, so 7 queued destroys take one
            // per frame for seven frames.
            int destroyCount = (int)Mathf.Ceil((float)destroysQueued / 10.0f);
            for (int i = destroyCount; i > 0; i--)
            {
                GameObject destroyObj = pendingDestroys.Dequeue();
                // The synchronous mode destroys outright. Otherwise an object carrying
                // PoolGroupData first has its data pooled out through its DynamicObject, then
                // returns to its pool group; anything else is destroyed.
                if (LoadObjectsSynchronously)
                {
                    Destroy(destroyObj);
                }
                else
                {
                    PoolGroupData poolData = destroyObj.GetComponent<PoolGroupData>();
                    if (poolData != null)
                    {
                        DynamicObject destroyDynObj = destroyObj.GetComponent<DynamicObject>();
                        if (destroyDynObj != null)
                        {
                            destroyDynObj.PoolOutObjectData();
                        }

                        poolContainer.PoolDestroy(poolData.groupID, destroyObj);
                    }
                    else
                    {
                        Destroy(destroyObj);
                    }
                }
            }
        }

        if (pendingUpdates.Count > 0)
        {
            // A snapshot is taken because updates that are held back get added to pendingUpdates
            // again inside the loop. They stay in arrival order and are retried next frame.
            ObjectUpdateData[] updatesToProcess = pendingUpdates.ToArray();
            pendingUpdates.Clear();

            foreach(ObjectUpdateData updateData in updatesToProcess)
            {
                if (LoadObjectsSynchronously)
                {
                    // An update is held back while its object's create is queued or its prefab is
                    // still loading, because ProcessComponentUpdates ignores ids it cannot find
                    // and the update would be lost.
                    if (pendingCreateIds.Contains(updateData.ObjectId) || loadingCreateIds.Contains(updateData.ObjectId))
                    {
                        pendingUpdates.Add(updateData);
                    }
                    else
                    {
                        ProcessComponentUpdates(updateData.ObjectId, updateData.ComponentEntities);
                    }
                }
                else if (pendingCreateIds.Contains(updateData.ObjectId) || loadingCreateIds.Contains(updateData.ObjectId))
                {
                    pendingUpdates.Add(updateData);
                }
                else
                {
                    ProcessComponentUpdates(updateData.ObjectId, updateData.ComponentEntities);
                }
            }
        }

        // Objects without a walkable surface re-snap to the surface and release stopped events
        // every frame. The Where clause is lazy, so allWorldObjects must not change while this
        // loop runs.
        foreach(DynamicObject obj in AllWorldObjects.Where(item => !item.HasWalkableSurface())) {
            obj.UpdateSurfacePosition();
            obj.ReleaseStoppedEvents();
        }

        // Cleared every frame; UpdateSurfacePositions is what sets it.
        updateSurfacesScheduled = false;
    }

    /// <summary>
    /// Registers each loaded ClientObjects mod bundle under its name. It uses the first GameObject
    /// asset in the bundle that has a ClientObjectLibrary, skips names already registered so repeat
    /// calls add only new bundles, and skips bundles with no such asset.
    /// </summary>
    public void InitializeCustomLibraries()
    {
        if (GameObjectSingleton<ApplicationController>.Instance.CustomBundleLibrary != null)
        {
            foreach (ModBundleData bundle in GameObjectSingleton<ApplicationController>.Instance.CustomBundleLibrary.Bundles.Values.Where(bd => bd.ModBundleType == ModBundleData.BundleType.ClientObjects))
            {
                if (!customObjectLibraries.ContainsKey(bundle.ModBundleName) && bundle.LoadedBundle != null)
                {
                    GameObject comp = bundle.LoadedBundle.LoadAllAssets<GameObject>().FirstOrDefault(item => item.GetComponent<ClientObjectLibrary>() != null);
                    if (comp != null)
                    {
                        customObjectLibraries.Add(bundle.ModBundleName, comp.GetComponent<ClientObjectLibrary>());
                    }
                }
            }
        }
    }
    /// <summary>
    /// Loads the fallback prefab from the base library, never from a custom bundle.
    /// </summary>
    public GameObject LoadMissingObject()
    {
        return LoadClientObject(c_MISSING_OBJECT_ASSET_ID, null);
    }

    /// <summary>
    /// Resolution order: a named custom bundle is used exclusively, and any failure there returns
    /// null with no fallback. Otherwise the base library path is used, through the cache for ids
    /// below its length or a plain Resources.Load above it. Only the uncached path substitutes the
    /// missing-object prefab when the load fails.
    /// </summary>
    public GameObject LoadClientObject(int _clientId, string _customAssetBundle)
    {
        if (!string.IsNullOrEmpty(_customAssetBundle))
        {
            if (!customObjectLibraries.ContainsKey(_customAssetBundle))
            {
                Debug.LogError("Custom Object Library is not loaded. BundleName: " + _customAssetBundle + ", ClientId: " + _clientId);
                return null;
            }

            if (_clientId >= customObjectLibraries[_customAssetBundle].ClientIdPrefabs.Length)
            {
                Debug.LogError("Custom Asset not found. BundleName: " + _customAssetBundle + ", ClientId: " + _clientId);
                return null;
            }

            if (customObjectLibraries[_customAssetBundle].ClientIdPrefabs[_clientId] == null)
            {
                Debug.LogError("Custom Asset not missing. BundleName: " + _customAssetBundle + ", ClientId: " + _clientId);
                return null;
            }

            return customObjectLibraries[_customAssetBundle].ClientIdPrefabs[_clientId];
        }

        // An id at or past the array end gets null. For example, with 10 entries, id 10 returns
        // null, while id 9 with an empty path also returns null.
        if (ClientObjectLibrary.Length <= _clientId || ClientObjectLibrary[_clientId] == null || ClientObjectLibrary[_clientId] == "")
        {
            return null;
        }

        // A cached slot is loaded once, and whatever Resources.Load returned is handed back,
        // including null when the asset does not exist.
        if (ClientObjectLibraryCache.Length > _clientId)
        {
            if (ClientObjectLibraryCache[_clientId] == null)
            {
                ClientObjectLibraryCache[_clientId] = Resources.Load(ClientObjectLibrary[_clientId], typeof(GameObject)) as GameObject;
            }

            return ClientObjectLibraryCache[_clientId];
        }

        GameObject clientObject = Resources.Load(ClientObjectLibrary[_clientId], typeof(GameObject)) as GameObject;
        if (clientObject == null)
        {
            Debug.LogError("Client object asset not found. ClientId: " + _clientId);
            return LoadMissingObject();
        }

        return clientObject;
    }
    /// <summary>
    /// Mirrors LoadClientObject, but delivers the result through returnCallback. The custom-bundle
    /// and cached branches finish without yielding, so only uncached base-library loads take more
    /// than one step.
    /// </summary>
    public IEnumerator LoadClientObjectAsync(int _clientId, string _customAssetBundle, System.Action<GameObject> returnCallback)
    {
        if (!string.IsNullOrEmpty(_customAssetBundle))
        {
            if (!customObjectLibraries.ContainsKey(_customAssetBundle))
            {
                Debug.LogError("Custom Object Library is not loaded. BundleName: " + _customAssetBundle + ", ClientId: " + _clientId);
                returnCallback?.Invoke(null);
                yield break;
            }

            if (_clientId >= customObjectLibraries[_customAssetBundle].ClientIdPrefabs.Length)
            {
                Debug.LogError("Custom Asset not found. BundleName: " + _customAssetBundle + ", ClientId: " + _clientId);
                returnCallback?.Invoke(null);
                yield break;
            }

            if (customObjectLibraries[_customAssetBundle].ClientIdPrefabs[_clientId] == null)
            {
                Debug.LogError("Custom Asset not missing. BundleName: " + _customAssetBundle + ", ClientId: " + _clientId);
                returnCallback?.Invoke(null);
                yield break;
            }

            returnCallback?.Invoke(customObjectLibraries[_customAssetBundle].ClientIdPrefabs[_clientId]);
            yield break;
        }

        if (ClientObjectLibrary.Length <= _clientId || ClientObjectLibrary[_clientId] == null || ClientObjectLibrary[_clientId] == "")
        {
            returnCallback?.Invoke(null);
            yield break;
        }

        if (ClientObjectLibraryCache.Length > _clientId)
        {
            if (ClientObjectLibraryCache[_clientId] == null)
            {
                ClientObjectLibraryCache[_clientId] = Resources.Load(ClientObjectLibrary[_clientId], typeof(GameObject)) as GameObject;
            }

            returnCallback?.Invoke(ClientObjectLibraryCache[_clientId]);
            yield break;
        }

        // Polls the request once per frame end until Unity reports it done, then reads the asset;
        // a failed load falls back to the synchronous missing-object prefab.
        ResourceRequest loadRequest = Resources.LoadAsync<GameObject>(ClientObjectLibrary[_clientId]);
        while (!loadRequest.isDone)
        {
            yield return new WaitForEndOfFrame();
        }

        GameObject clientObject = loadRequest.asset as GameObject;
        if (clientObject == null)
        {
            Debug.LogError("Client object asset not found. ClientId: " + _clientId);
            returnCallback?.Invoke(LoadMissingObject());
            yield break;
        }
        returnCallback?.Invoke(clientObject);
    }

    /// <summary>
    /// Only whether _charList is empty decides the outcome: with any character, slot 0 is selected;
    /// with none, a character is created from a fixed name literal.
    /// </summary>
    public void OnCharSelect(List<ApplicationController.CharListEntry> _charList, List<ApplicationController.PlayerTemplateEntry> _startingTemplates, string _availableImmortalType, int _charSlotsAllowed, int _lockedSlots)
    {
        // If user selected a character, do so, otherwise create a character
        if (_charList.Count > 0)
        {
            GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendCharacterSelected(0); // Hard coded
            return;
        }
        GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendCreateCharacter("Bob", true, null);
    }

    /// <summary>
    /// Entry point for server object messages; each message is handled in array order.
    /// </summary>
    internal void ProcessObjectUpdates(ObjectUpdateData[] _objectUpdates)
    {
        foreach (ObjectUpdateData update in _objectUpdates)
        {
            switch (update.ObjectUpdateType)
            {
                case ObjectUpdateData.UpdateType.CREATE:
                    // Creates for the local user bypass the queue and start at once, so the local
                    // player object is not delayed behind other queued creates.
                    if (update.AttachedUser != null && update.AttachedUser.IsLocal)
                    {
                        if (LoadObjectsSynchronously)
                        {
                            CreateObject(update.ObjectId, update.AttachedUser, update.ComponentEntities);
                        }
                        else
                        {
                            StartCoroutine(CreateObjectAsync(update.ObjectId, update.AttachedUser, update.ComponentEntities));
                        }
                    }
                    else
                    {
                        pendingCreates.Enqueue(update);
                    }
                    break;
                case ObjectUpdateData.UpdateType.DESTROY:
                    // The local player's object is destroyed immediately; others are deferred. Any
                    // queued create with this id is dropped, and clearing loadingCreateIds makes
                    // an in-flight CreateObjectAsync discard its object after loading.
                    bool isLocalPlayer = update.AttachedUser != null && update.AttachedUser.IsLocal;
                    DestroyObject(update.ObjectId, isLocalPlayer);
                    // Rebuilds the queue without the destroyed id while keeping the order of the
                    // remaining creates.
                    pendingCreates = new Queue<ObjectUpdateData>(pendingCreates.Where(item => item.ObjectId != update.ObjectId));
                    loadingCreateIds.Remove(update.ObjectId);
                    break;
                case ObjectUpdateData.UpdateType.UPDATE:
                    // Updates for the current local player apply immediately. Every other update
                    // waits for Update, where it is held back until its create has run.
                    if (GameObjectSingleton<ApplicationController>.Instance.Player && update.ObjectId == GameObjectSingleton<ApplicationController>.Instance.Player.ObjectId)
                    {
                        ProcessComponentUpdates(update.ObjectId, update.ComponentEntities);
                    }
                    else
                    {
                        pendingUpdates.Add(update);
                    }
                    
                    break;
            }
        }
    }

    /// <summary>
    /// Moves local control to another mobile. It adds a MobileInstance to the old player object and
    /// a LocalPlayer to the target, copies state into each through Initialize, swaps the tracked
    /// references, and only then destroys the old components. Unity's Destroy takes effect at frame
    /// end, so they are still readable during Initialize.
    /// </summary>
    public void ChangeLocalPlayerObject(ulong _targetId)
    {
        GameObject obj = GetObjectById(_targetId);
        MobileInstance otherPlayer = obj != null ? obj.GetComponent<MobileInstance>() : null;
        if (otherPlayer != null)
        {
            LocalPlayer oldPlayer = GameObjectSingleton<ApplicationController>.Instance.Player.GetComponent<LocalPlayer>();
            MobileInstance replacedMobileInst = GameObjectSingleton<ApplicationController>.Instance.Player.gameObject.AddComponent<MobileInstance>();

            LocalPlayer newPlayer = obj.AddComponent<LocalPlayer>();
            replacedMobileInst.Initialize(oldPlayer);
            newPlayer.Initialize(otherPlayer);

            ReplaceTrackedMobile(oldPlayer, replacedMobileInst);
            ReplaceTrackedMobile(otherPlayer, newPlayer);

            Destroy(otherPlayer);
            Destroy(oldPlayer);

            GameObjectSingleton<ApplicationController>.Instance.Player = newPlayer;

            // The day/night centre follows the new player only when neither the god view nor the
            // fly camera is on.
            if (DayNightCycle.Instance != null && !ToggleGodView.IsOn && !ToggleFlyCamera.IsOn)
            {
                DayNightCycle.Instance.GameCenter = newPlayer.transform;
            }
        }
    }

    /// <summary>
    /// Swaps a component reference in place in each tracking list that holds it, so list order is
    /// kept; lists that do not contain _old are left unchanged.
    /// </summary>
    private void ReplaceTrackedMobile(MobileInstance _old, MobileInstance _new)
    {
        int index = allMobiles.IndexOf(_old);
        if (index >= 0)
        {
            allMobiles[index] = _new;
        }
        index = allObjects.IndexOf(_old);
        if (index >= 0)
        {
            allObjects[index] = _new;
        }
        index = allWorldObjects.IndexOf(_old);
        if (index >= 0)
        {
            allWorldObjects[index] = _new;
        }
    }

    public GameObject GetObjectById(ulong _objectId)
    {
        if (objectLibrary.ContainsKey(_objectId))
        {
            return objectLibrary[_objectId];
        }
        return null;
    }

    /// <summary>
    /// Returns null for objects flagged PendingDestroy, so lookups ignore objects queued for
    /// destruction. This relies on every tracked GameObject carrying a DynamicObject.
    /// </summary>
    public DynamicObject GetDynamicObjectById(ulong _objectId)
    {
        GameObject obj = GetObjectById(_objectId);
        if (obj != null)
        {
            DynamicObject dynObj = obj.GetComponent<DynamicObject>();
            if (dynObj.PendingDestroy)
            {
                return null;
            }
            return dynObj;
        }
        return null;
    }

    /// <summary>
    /// Returns a ClientObject that has no DynamicObject link, or one whose DynamicObject is not
    /// pending destroy.
    /// </summary>
    public ClientObject GetClientObjectById(ulong _objectId)
    {
        GameObject obj = GetObjectById(_objectId);
        if (obj != null)
        {
            ClientObject clientObj = obj.GetComponent<ClientObject>();
            if (clientObj != null)
            {
                if (clientObj.DynamicInst == null || !clientObj.DynamicInst.PendingDestroy)
                {
                    return clientObj;
                }
            }
        }
        return null;
    }

    public ClientObject GetPermanentObjectById(int _permId)
    {
        if (PermanentObjectLookup.ContainsKey(_permId))
        {
            return PermanentObjectLookup[_permId];
        }
        return null;
    }

    public MobileInstance GetMobileObjectById(ulong _objectId)
    {
        DynamicObject obj = GetDynamicObjectById(_objectId);
        if (obj != null && obj is MobileInstance)
        {
            return (MobileInstance)obj;
        }
        return null;
    }

    public DestructibleInstance GetDestructibleObjectById(ulong _objectId)
    {
        DynamicObject obj = GetDynamicObjectById(_objectId);
        if (obj != null && obj is DestructibleInstance)
        {
            return (DestructibleInstance)obj;
        }
        return null;
    }

    /// <summary>
    /// Walks ContainerId links up to an object whose ContainerId is 0. For example, an item in a
    /// bag held by a mobile in the world returns the mobile. If a container in the chain cannot be
    /// found, the last object found is returned.
    /// </summary>
    public DynamicObject GetTopLevelObject(DynamicObject _object)
    {
        DynamicObject returnObject = _object;
        while (returnObject.ContainerId != 0)
        {
            DynamicObject containerObject = GetDynamicObjectById(returnObject.ContainerId);
            if (containerObject == null)
            {
                break;
            }
            returnObject = containerObject;
        }
        return returnObject;
    }

    /// <summary>
    /// Lazily scans every tracked object and yields those whose ContainerId matches, so passing 0
    /// yields all uncontained objects. Consume it before any create or destroy changes
    /// objectLibrary, because the dictionary enumerator throws on modification.
    /// </summary>
    public IEnumerable GetObjectsInContainer(ulong _containerId)
    {
        foreach (GameObject objInst in objectLibrary.Values)
        {
            if (objInst != null)
            {
                DynamicObject dynObj = objInst.GetComponent<DynamicObject>();
                if (dynObj.ContainerId == _containerId)
                {
                    yield return dynObj;
                }
            }
        }
    }

    /// <summary>
    /// Yields mobiles within maxDistance of the local player, inclusive. It skips the player itself
    /// and any mobile with a parent transform, and yields nothing when there is no local player.
    /// </summary>
    public IEnumerable<MobileInstance> GetNearbyMobiles(float maxDistance)
    {
        LocalPlayer me = GameObjectSingleton<ApplicationController>.Instance != null ? GameObjectSingleton<ApplicationController>.Instance.Player : null;
        if (me != null)
        {
            foreach (MobileInstance mobile in AllMobiles)
            {
                if (mobile != me && mobile.transform.parent == null && Vector3.Distance(mobile.transform.position, me.transform.position) <= maxDistance)
                {
                    yield return mobile;
                }
            }
        }
    }

    public void OnDrawGizmos()
    {
    }

    /// <summary>
    /// Prefers the map bundle's StaticCollisionData when a map bundle is loaded, and otherwise
    /// loads "MapData/" + MapName + "StaticCollisionData" from Resources. If neither exists,
    /// nothing is loaded.
    /// </summary>
    public void LoadStaticCollisionData(string MapName)
    {
        TextAsset mapBytes = null;
        if (GameObjectSingleton<ApplicationController>.Instance.CurMapBundle != null)
        {
            mapBytes = MapData.Instance.StaticCollisionData;
        }

        if (mapBytes == null)
        {
            // Can't use asset loader here because the Stream is returned by a different method than is used same as in client headless
            mapBytes = (TextAsset)Resources.Load("MapData/" + GameObjectSingleton<ApplicationController>.Instance.MapName + "StaticCollisionData");
        }
        if (mapBytes != null)
        {
            MemoryStream stream = new MemoryStream(mapBytes.bytes);

            CollisionPathMap.LoadStaticCollisionData(stream);
        }
    }

    /// <summary>
    /// Registers a map object placed in the scene. It rejects duplicate permanent ids, caches local
    /// bounds for the object's client id on first sight, and replays any stored non-zero visual
    /// state. Collision entries are added for every call that is not rejected, including
    /// PermanentId 0.
    /// </summary>
    public void AddPermanentObject(ClientObject _newObj)
    {
        if (CollisionPathMap == null)
        {
            CollisionPathMap = new CollisionPathMap(new Vec2(MapData.Instance.MapExtents.x, MapData.Instance.MapExtents.y));
        }

        if (_newObj.PermanentId != 0)
        {
            if (PermanentObjectLookup.ContainsKey(_newObj.PermanentId))
            {
                Debug.LogError("[AddPermanentObject] There are two objects in the map with the same id! (" + _newObj.PermanentId + ")");
                return;
            }
            if (clientObjectCollisionBounds == null)
            {
                clientObjectCollisionBounds = new Dictionary<int, List<Rect3>>();
            }
            // A ClientId of 0 never gets cached bounds, and later objects with a cached ClientId
            // reuse the bounds computed from the first one.
            if (_newObj.ClientId != 0 && !clientObjectCollisionBounds.ContainsKey(_newObj.ClientId))
            {
                clientObjectCollisionBounds[_newObj.ClientId] = GenerateLocalCollisionBoundsForClientID(_newObj);
            }
            PermanentObjectLookup.Add(_newObj.PermanentId, _newObj);
            
            // States can arrive before the object registers. In that case the stored non-zero
            // state is applied now; state 0 is skipped.
            if (currentPermanentObjectStates != null)
            {
                byte stateIndex = 0;
                if (currentPermanentObjectStates.TryGetValue((uint)_newObj.PermanentId, out stateIndex) && stateIndex != 0)
                {
                    // Objects with IStateHandler components get the state through them; otherwise
                    // a SetVisualState message is sent, which does nothing if there is no
                    // receiver.
                    IStateHandler[] stateHandlers = _newObj.GetComponentsInChildren<IStateHandler>();
                    if (stateHandlers.Length > 0)
                    {
                        foreach (IStateHandler handler in stateHandlers)
                        {
                            handler.UpdateVisualState(stateIndex);
                        }
                    }
                    else
                    {
                        _newObj.gameObject.SendMessage("SetVisualState", stateIndex, SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
        }

        AddPermanentObjectCollisionEntries(_newObj);
    }

    /// <summary>
    /// Removes only the lookup entry; collision entries already added for the object remain in
    /// CollisionPathMap.
    /// </summary>
    public void RemovePermanentObject(ClientObject _objRef)
    {
        if (_objRef.PermanentId != 0 && PermanentObjectLookup.ContainsKey(_objRef.PermanentId))
        {
            PermanentObjectLookup.Remove(_objRef.PermanentId);
        }
    }

    /// <summary>
    /// Reads the map's permanent-object XML (map bundle first, then Resources) to list every
    /// permanent id, starting all at state 0. It then applies the server's initial states and marks
    /// permanent objects as initialized.
    /// </summary>
    public void InitializePermanentObjectStates(PermanentObjectStateUpdateData[] initialStateData)
    {
        TextAsset permanentObjectBytes = null;
        if (GameObjectSingleton<ApplicationController>.Instance.CurMapBundle != null)
        {
            permanentObjectBytes = MapData.Instance.PermanentObjectsData;
        }

        if (permanentObjectBytes == null)
        {
            permanentObjectBytes = (TextAsset)Resources.Load("MapData/" + GameObjectSingleton<ApplicationController>.Instance.MapName + "PermanentObjects");
        }

        if (permanentObjectBytes != null)
        {
            MemoryStream stream = new MemoryStream(permanentObjectBytes.bytes);
            XmlSerializer serializer = new XmlSerializer(typeof(WorldTemplateObjects));
            using (XmlReader reader = XmlReader.Create(stream))
            {
                WorldTemplateObjects templateObjects = serializer.Deserialize(reader) as WorldTemplateObjects;
                // The key is the second space-separated token of ObjectCreationParams, parsed as
                // uint; for example, a value of "X 42 …" gives key 42. A missing token or
                // non-numeric text throws, and a repeated id makes ToDictionary throw.
                currentPermanentObjectStates = templateObjects.Items
                    .Where(item => item is WorldTemplateObjectsStaticObject)
                    .ToDictionary(staticItem => uint.Parse(((WorldTemplateObjectsStaticObject)staticItem).ObjectCreationParams.Split(' ')[1]),
                                  staticItem => (byte)0);
            }

            // Non-zero states are applied to registered objects now. The stored value covers
            // objects that register later through AddPermanentObject.
            if (initialStateData != null)
            {
                for (int i = 0; i < initialStateData.Length; ++i)
                {
                    uint permanentId = initialStateData[i].PermanentId;
                    byte stateIndex = initialStateData[i].StateIndex;
                    ClientObject co;
                    if (stateIndex != 0 && PermanentObjectLookup.TryGetValue((int)permanentId, out co))
                    {
                        IStateHandler[] stateHandlers = co.GetComponentsInChildren<IStateHandler>();
                        if (stateHandlers.Length > 0)
                        {
                            foreach (IStateHandler handler in stateHandlers)
                            {
                                handler.UpdateVisualState(stateIndex);
                            }
                        }
                        else
                        {
                            co.gameObject.SendMessage("SetVisualState", stateIndex, SendMessageOptions.DontRequireReceiver);
                        }
                    }
                    // The indexer adds ids that are absent from the XML list, so server-supplied
                    // ids are always recorded.
                    currentPermanentObjectStates[permanentId] = stateIndex;
                }
            }
        }
        else
        {
            Debug.LogWarning("[InitializePermanentObjectStates] Map has no client side permanent object data.");
        }

        permanentObjectsInitialized = true;
    }

    /// <summary>
    /// Applies the state to a registered object, state 0 included. The stored state changes only
    /// for ids already in currentPermanentObjectStates, so unknown ids are not remembered.
    /// </summary>
    public void SetPermanentObjectState(int permanentId, byte stateIndex)
    {
        ClientObject co;
        if (Instance.PermanentObjectLookup.TryGetValue(permanentId, out co) && co != null)
        {
            IStateHandler[] stateHandlers = co.GetComponentsInChildren<IStateHandler>();
            if (stateHandlers.Length > 0)
            {
                foreach (IStateHandler handler in stateHandlers)
                {
                    handler.UpdateVisualState(stateIndex);
                }
            }
            else
            {
                co.gameObject.SendMessage("SetVisualState", stateIndex, SendMessageOptions.DontRequireReceiver);
            }
        }

        if (currentPermanentObjectStates != null && currentPermanentObjectStates.ContainsKey((uint)permanentId))
        {
            currentPermanentObjectStates[(uint)permanentId] = stateIndex;
        }
    }

    /// <summary>
    /// Requires InitializePermanentObjectStates to have run, since it reads
    /// currentPermanentObjectStates without a null check. Only non-zero entries are visually reset
    /// and zeroed.
    /// </summary>
    public void ResetPemanentObjectStates()
    {
        Debug.Log("[ResettingPermanentObjectStates] PermanentObjectCount: " + PermanentObjectLookup.Count);

        // Keys are copied to an array first because the loop writes values back into the
        // dictionary.
        uint[] permanentIds = currentPermanentObjectStates.Keys.ToArray();
        foreach (uint id in permanentIds)
        {
            if (currentPermanentObjectStates[id] != 0)
            {
                ClientObject co;
                if (Instance.PermanentObjectLookup.TryGetValue((int)id, out co))
                {
                    IStateHandler[] stateHandlers = co.GetComponentsInChildren<IStateHandler>();
                    if (stateHandlers.Length > 0)
                    {
                        foreach (IStateHandler handler in stateHandlers)
                        {
                            handler.UpdateVisualState(0);
                        }
                    }
                    else
                    {
                        co.gameObject.SendMessage("SetVisualState", (byte)0, SendMessageOptions.DontRequireReceiver);
                    }
                }
                currentPermanentObjectStates[id] = 0;
            }
        }
    }

    /// <summary>
    /// Truncates toward zero to three decimals. For example, 1.23456 becomes 1234.56, then 1234,
    /// then 1.234, and -1.23456 becomes -1.234.
    /// </summary>
    float CropPrecision(float value)
    {
        return (int)(value * 1000.0f) / 1000.0f;
    }

    /// <summary>
    /// Computes bounds in the object's own local frame. It temporarily unparents the object, moves
    /// it to the origin with identity rotation and the prefab's scale, runs
    /// CalculateCollisionBounds, and then restores parent, position, rotation and scale.
    /// </summary>
    public List<Rect3> GenerateLocalCollisionBoundsForClientID(ClientObject clientObject)
    {
        List<Rect3> localCollisionBounds = new List<Rect3>();
        GameObject prefab = Instance.LoadClientObject(clientObject.ClientId, clientObject.CustomObjectLibrary);
        if (prefab != null)
        {
            Transform clientTransform = clientObject.transform;

            Vector3 position = clientTransform.position;
            Quaternion rotation = clientTransform.rotation;
            Vector3 scale = clientTransform.localScale;

            Transform parent = clientObject.transform.parent;

            // The parent is cleared before positioning so that zero means world origin. On
            // restore, the parent is set first so the saved world position and rotation are
            // reapplied under it.
            clientTransform.parent = null;
            clientTransform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
            clientTransform.localScale = prefab.transform.localScale;

            clientObject.CalculateCollisionBounds();
            if (clientObject.LocalCollisionBounds.Any())
            {
                localCollisionBounds.AddRange(clientObject.LocalCollisionBounds);
            }

            clientTransform.parent = parent;
            clientTransform.SetPositionAndRotation(position, rotation);
            clientTransform.localScale = scale;
        }
        return localCollisionBounds;
    }

    /// <summary>
    /// Same result from a fresh prefab instance at the origin instead of a scene object. The
    /// instance is removed with DestroyImmediate, so nothing is left behind.
    /// </summary>
    public List<Rect3> GenerateLocalCollisionBoundsForClientID(int _id, string bundle)
    {
        List<Rect3> localCollisionBounds = new List<Rect3>();
        GameObject prefab = Instance.LoadClientObject(_id, bundle);
        if (prefab != null)
        {
            ClientObject clientObject = Instantiate(prefab, Vector3.zero, default(Quaternion)).GetComponent<ClientObject>();

            clientObject.CalculateCollisionBounds();
            if (clientObject.LocalCollisionBounds.Any())
            {
                localCollisionBounds.AddRange(clientObject.LocalCollisionBounds);
            }

            DestroyImmediate(clientObject.gameObject);
        }
        return localCollisionBounds;
    }

    public List<Rect3> GetCollisionBoundsForClientID(int _id)
    {
        if (clientObjectCollisionBounds != null && clientObjectCollisionBounds.ContainsKey(_id))
        {
            return clientObjectCollisionBounds[_id];
        }
        return null;
    }

    /// <summary>
    /// Converts the cached local bounds for the object's client id into world footprints, using the
    /// position, scale and Euler rotation cropped to three decimals. Each footprint becomes a 2D
    /// rectangle whose height is the bound's maximum Y.
    /// </summary>
    public void AddPermanentObjectCollisionEntries(ClientObject _newObj)
    {
        if (!_newObj.CollisionEnabled)
        {
            return;
        }
        Transform objectTransform = _newObj.transform;

        Vec3 position = UnityUtil.ConvertToServerPos(objectTransform.position, false);

        position.X = CropPrecision(position.X);
        position.Y = CropPrecision(position.Y);
        position.Z = CropPrecision(position.Z);

        Vec3 scale = new Vec3(CropPrecision(objectTransform.localScale.x),
                              CropPrecision(objectTransform.localScale.y),
                              CropPrecision(objectTransform.localScale.z));
        Vec3 rotation = new Vec3(CropPrecision(objectTransform.rotation.eulerAngles.x),
                                 CropPrecision(objectTransform.rotation.eulerAngles.y),
                                 CropPrecision(objectTransform.rotation.eulerAngles.z));

        // Returns without entries when no bounds were cached for this client id, for example an
        // object whose ClientId is 0.
        List<Rect3> clientObjectBounds = GetCollisionBoundsForClientID(_newObj.ClientId);
        if(clientObjectBounds == null)
        {
            return;
        }
        // The Select is lazy. Each world bound is computed as the foreach below enumerates it and
        // is recorded under the object's permanent id.
        IEnumerable<CoreUtil.CollisionEntry> collisionEntries = clientObjectBounds.Select(bound =>
        {
            Rect3 worldBounds = CollisionPathMap.GetWorldCollisionBounds(position, rotation, scale, bound);

            return new CoreUtil.CollisionEntry() {
                CollisionBounds = new Rect2(worldBounds),
                Height = worldBounds.GetMaxY()
            };
        });

        if(collisionEntries == null)
        {
            return;
        }

        foreach(CoreUtil.CollisionEntry entry in collisionEntries)
        {
            CollisionPathMap.AddPermanentCollisionEntry((uint)_newObj.PermanentId, entry);
        }
    }

    /// <summary>
    /// Uses child BoxColliders named exactly "Collider", including ones on inactive children. Each
    /// collider's world vertices become one permanent entry.
    /// </summary>
    public void AddCollisionEntriesFromBoxCollider(ClientObject _newObj)
    {
        if(!_newObj.CollisionEnabled)
        {
            return;
        }
        BoxCollider[] components = _newObj.GetComponentsInChildren<BoxCollider>(true);
        for(int i = 0; i < components.Length; ++i)
        {
            if(components[i].gameObject.name == "Collider")
            {
                Rect3 objBounds = new Rect3 (UnityUtil.GetColliderWorldVertexPositions(components[i].transform, new Bounds(components[i].center, components[i].size)));

                CollisionEntry entry = new CollisionEntry() {
                    CollisionBounds = new Rect2 (objBounds),
                    Height = objBounds.GetMaxY ()
                };
                CollisionPathMap.AddPermanentCollisionEntry((uint)_newObj.PermanentId, entry);
            }
        }
    }

    /// <summary>
    /// Unlike the permanent entries, Height here is measured from the object's base. For example, a
    /// bound whose top is at Y 13 on an object at Y 10 gives a height of 3.
    /// </summary>
    public CollisionEntry GetCollisionEntryFromRect(ClientObject _object, Rect3 bound)
    {
        Vec3 position = UnityUtil.ConvertToServerPos(_object.transform.position, false);
        Vec3 rotation = UnityUtil.CreateFromVector3(_object.transform.eulerAngles);
        Vec3 scale = UnityUtil.CreateFromVector3(_object.transform.localScale);

        Rect3 worldBound = CollisionPathMap.GetWorldCollisionBounds(position, rotation, scale, bound);

        return new CollisionEntry()
        {
            CollisionBounds = new Rect2(worldBound),
            Height = worldBound.UpperTopLeft.Y - position.Y
        };
    }

    public CollisionEntry[] GetCollisionEntriesFromServerBounds(ClientObject _object)
    {
        CollisionEntry[] entries = _object.LocalCollisionBounds.Select(bound => {
            return GetCollisionEntryFromRect(_object, bound);
        }).ToArray();

        return entries;
    }

    /// <summary>
    /// Mobiles get no entries. Each server-supplied local bound becomes a dynamic entry keyed by
    /// ObjectId, so ClearCollisionEntriesForObject can remove them together.
    /// </summary>
    public void AddCollisionEntriesFromServerBounds(DynamicObject _object)
    {
        if (CollisionPathMap != null && _object as MobileInstance == null)
        {
            int count = 0;

            foreach(Rect3 bound in _object.ClientObjComp.LocalCollisionBounds)
            {
                CollisionPathMap.AddDynamicCollisionEntry(_object.ObjectId, GetCollisionEntryFromRect(_object.ClientObjComp, bound));
                ++count;
            }
        }
    }

    /// <summary>
    /// Removal uses the object's current transform position converted to 2D server coordinates.
    /// </summary>
    public void ClearCollisionEntriesForObject(DynamicObject _dynObject)
    {
        if (CollisionPathMap != null)
        {
            CollisionPathMap.RemoveCollisionEntriesForObject(_dynObject.ObjectId, UnityUtil.ConvertToServerPos2(_dynObject.transform.position));
        }
    }

    public void ClearCollisionEntriesForPermanentObject(ClientObject _permanentObject)
    {
        CollisionPathMap.RemoveCollisionEntriesForPermanentObject((uint)_permanentObject.PermanentId, UnityUtil.ConvertToServerPos2(_permanentObject.transform.position));
    }

    /// <summary>
    /// Applies a server position or container change. It handles drop and unequip first, then
    /// reparents or positions the object, updates dynamic collision, and finally stores ContainerId
    /// and IsEquipped. The collision and container branches compare against the old ContainerId, so
    /// those fields must be written last.
    /// </summary>
    public void UpdateObjectPosition(DynamicObject _object, Vec3 _objectPos, Vec3 _rotation, ulong _containerId, bool _isEquipped, bool _isNew)
    {
        // The object under CarrySlot counts as dropped when it moves anywhere other than the local
        // player's unequipped container; it is then moved back to the default render layer.
        bool isCarriedObject = false;
        bool wasEquipped = _object.IsEquipped;
        Vector3 oldPos = _object.transform.position;
        DynamicObject carriedObject = GetCarriedObject();
        if (carriedObject != null && _object.ObjectId == carriedObject.ObjectId)
        {
            if(_containerId != GameObjectSingleton<ApplicationController>.Instance.Player.ObjectId || _isEquipped)
            {
                isCarriedObject = true;
                _object.SetRendererLayerRecursively(UnityUtil.DefaultLayer);
            }
        }

        // An equipped object that becomes unequipped or changes container is first unequipped from
        // the mobile it was equipped on.
        if (_object.IsEquipped)
        {
            if (!_isEquipped || _object.ContainerId != _containerId)
            {
                MobileInstance parentMobile = GetMobileObjectById(_object.ContainerId);
                if (parentMobile != null)
                {
                    parentMobile.UnequipObject(_object.ObjectId);
                }
                _object.IsEquipped = false;
            }
        }

        if (_containerId != 0)
        {
            if (_object.ContainerId != _containerId || wasEquipped != _isEquipped)
            {
                LocalPlayer player = GameObjectSingleton<ApplicationController>.Instance.Player;
                // Moving unequipped into the local player's container means a pickup: the object
                // goes to CarrySlot at local zero on the carried layer, and mouse-over is cleared.
                if (player != null && _containerId == player.ObjectId && !_isEquipped)
                {
                    // picked up the object.
                    _object.PlaySoundWithIdentifierAtLoc("Pickup", 0, "", true, null);
                    _object.transform.parent = CarrySlot;
                    _object.transform.localPosition = Vector3.zero;
                    _object.SetRendererLayerRecursively(UnityUtil.CarriedObjectLayer);
                    InputController.Instance.ObjectPicker.ClearMouseOverObject();
                }
                else
                {
                    // Any other container gets a ContainerObject added on demand. The object is
                    // placed with the server's local position and rotation and, if equipped, is
                    // equipped on that container's MobileInstance.
                    GameObject containerObj = GetObjectById(_containerId);
                    if (containerObj != null)
                    {
                        ContainerObject containerObject = containerObj.GetComponent<ContainerObject>();
                        if (containerObject == null)
                        {
                            containerObject = containerObj.AddComponent<ContainerObject>();
                        }
                        containerObject.PutObjectInContainer(_object, UnityUtil.CreateFromVec3(_objectPos), UnityUtil.CreateFromVec3(_rotation));

                        if (_isEquipped)
                        {
                            containerObject.GetComponent<MobileInstance>().EquipObject(_object.GetComponent<EquipmentObject>());
                            _object.IsEquipped = true;
                        }
                    }
                    else
                    {
                        Debug.LogError("Failed to find container " + _containerId + " for object " + _object.ObjectId + " with name " + _object.DisplayName);
                    }
                }
            }
            else
            {
                // Same container and same equip state: only the local position changes.
                _object.transform.localPosition = UnityUtil.CreateFromVec3(_objectPos);
            }
        }
        else
        {
            _object.transform.parent = null;

            _object.SetPosition(_objectPos, true);
            

            // Objects without an interior switch to the interior-lit layer when a downward raycast
            // hits a roof, and to the default layer otherwise.
            if (!_object.HasInterior())
            {
                RaycastHit hit;
                if (UnityUtil.RaycastDown(_object.transform.position, UnityUtil.RoofLayer, out hit))
                {
                    _object.SetRendererLayerRecursively(UnityUtil.InteriorLitLayer);
                }
                else
                {
                    _object.SetRendererLayerRecursively(UnityUtil.DefaultLayer);
                }
            }

            _object.transform.localRotation = Quaternion.Euler(_rotation.X, _rotation.Y, _rotation.Z);
        }

        // Collision by transition: a new object or one leaving a container into the world adds
        // entries; world to container clears them; a world object that moved clears and re-adds;
        // leaving one container for another removes it from the old ContainerObject.
        if (_containerId == 0 && (_isNew || _object.ContainerId != 0)) // contained in the world
        {
            AddCollisionEntriesFromServerBounds(_object);
        }
        else if (!_isNew && _containerId != 0 && _object.ContainerId == 0)
        {
            ClearCollisionEntriesForObject(_object);
        }
        else if (!_isNew && _containerId == 0 && _object.ContainerId == 0 && oldPos != _object.transform.position)
        {
            ClearCollisionEntriesForObject(_object);
            AddCollisionEntriesFromServerBounds(_object);
        }
        else if (!_isNew && _object.ContainerId != 0 && _object.ContainerId != _containerId) // contained in an object and the new position shows that it was removed from it.
        {
            GameObject containerObject = GetObjectById(_object.ContainerId);
            if (containerObject != null)
            {
                ContainerObject containerComponent = containerObject.GetComponent<ContainerObject>();
                if (containerComponent != null)
                {
                    containerComponent.RemoveObjectFromContainer(_object);
                }
            }
        }

        // A dropped carried object returns to the default layer only when it lands in the world;
        // the drop sound plays either way.
        if (isCarriedObject)
        {
            if (_containerId == 0)
            {
                _object.SetRendererLayerRecursively(UnityUtil.DefaultLayer);
            }
            _object.PlaySoundWithIdentifierAtLoc("Drop", 0, "", true, null);
        }
        _object.RefreshShaderProperties();
        ulong oldContainerId = _object.ContainerId;
        _object.ContainerId = _containerId;
        _object.IsEquipped = _isEquipped;

        // allWorldObjects is adjusted only when the container id actually changed, and Contains
        // prevents double entries.
        if(oldContainerId != _containerId)
        {
            if(_containerId == 0)
            {
                if(!allWorldObjects.Contains(_object))
                {
                    allWorldObjects.Add(_object);
                }
            }
            else if(_containerId != 0)
            {
                allWorldObjects.Remove(_object);
            }
        }
    }

    /// <summary>
    /// Returns the first DynamicObject under CarrySlot, or null when nothing is carried.
    /// </summary>
    public DynamicObject GetCarriedObject()
    {
        return CarrySlot.GetComponentInChildren<DynamicObject>();
    }

    /// <summary>
    /// Reuses the first empty root under RenderScenes, otherwise creates one at the running offset.
    /// For example, the first three roots sit at local x 0, 100 and 200.
    /// </summary>
    public Transform GetRenderSceneParent()
    {
        foreach (Transform transform in RenderScenes)
        {
            if (transform.childCount == 0)
            {
                return transform;
            }
        }

        GameObject newObj = new GameObject();
        newObj.name = "RenderSceneRoot";
        newObj.transform.parent = RenderScenes;
        newObj.transform.localPosition = renderSceneOffset;
        renderSceneOffset = new Vector3(renderSceneOffset.x + 100.0f, renderSceneOffset.y, renderSceneOffset.z);
        
        return newObj.transform;
    }

    /// <summary>
    /// Spawns a named effect with self-destruction. Optional "Radius", "ShaderProps" and "Lifetime"
    /// arguments are read from _effectArgs; a name missing from EffectsLibrary does nothing.
    /// </summary>
    public void PlayEffectAtLocation(string _effect, Vector3 _location, float durationSecs = 0.0f, string _effectArgs = null)
    {
        GameObject effectInst = InstantiateEffect(_effect);
        if (effectInst != null)
        {
            AutoDestroyParticle autoDestroy = effectInst.GetComponent<AutoDestroyParticle>();
            if (autoDestroy == null)
            {
                autoDestroy = effectInst.AddComponent<AutoDestroyParticle>();
            }
            // A duration of 0 keeps the AutoDestroyParticle's existing lifetime.
            if (durationSecs != 0.0f)
            {
                autoDestroy.Lifetime = durationSecs;
            }
            string radiusStr;
            if ((radiusStr = UnityUtil.ExtractEffectArg(_effectArgs, "Radius")) != null)
            {
                // float.Parse uses the invariant culture and throws on text it cannot parse.
                float radius = float.Parse(radiusStr, CultureInfo.InvariantCulture);
                // The radius scales only x and z, and y is fixed at 2. For example, "3.5" gives a
                // scale of (3.5, 2, 3.5).
                effectInst.transform.localScale = new Vector3(radius, 2.0f, radius);
            }

            string shaderString;
            if ((shaderString = UnityUtil.ExtractEffectArg(_effectArgs, "ShaderProps")) != null)
            {
                if (effectInst.TryGetComponent(out ShaderStateHandler effectShaderHandler))
                {
                    effectShaderHandler.CommandPropertyChanged(shaderString);
                }
                else
                {
                    Debug.LogError($"Failed to get {nameof(ShaderStateHandler)} from '{effectInst.name}'");
                }
            }

            // The name is reset to the effect name, replacing the default name Instantiate gives
            // the copy.
            effectInst.name = _effect;
            effectInst.transform.position = _location;

            string lifetimeStr;
            if ((lifetimeStr = UnityUtil.ExtractEffectArg(_effectArgs, "Lifetime")) != null)
            {
                float lifetime = float.Parse(lifetimeStr, CultureInfo.InvariantCulture);
                // A negative Lifetime leaves the particles unchanged. Otherwise it sets a constant
                // start lifetime on the particle system of the effect's first child, which must
                // exist.
                if (lifetime >= 0.0f)
                {
                    var mainModule = effectInst.transform.GetChild(0).GetComponent<ParticleSystem>().main;
                    mainModule.startLifetime = new ParticleSystem.MinMaxCurve(lifetime);
                }
            }
        }
    }

    /// <summary>
    /// Launches an effect from source to target. Prefabs with EffectSettings use a homing move,
    /// optionally from a named "Bone"; others get a ProjectileEffect, optionally starting from a
    /// "WispIndex" transform. Both then start at the source and receive InitEffect with the
    /// argument string.
    /// </summary>
    public void PlayProjectileEffect(string _effect, GameObject _sourceObject, GameObject _targetObject, float _velocityUnitsPerSecond, float _durationSecs, string _effectArgs, float _destroyDelaySecs, string _flightSound)
    {
        GameObject effectInst = InstantiateEffect(_effect);
        effectInst.name = _effect;
        EffectSettings effectSettings = effectInst.GetComponent<EffectSettings>();
        if (effectSettings != null)
        {
            string boneString;
            if ((boneString = UnityUtil.ExtractEffectArg(_effectArgs, "Bone")) != null)
            {
                if (_sourceObject != null)
                {
                    Transform boneTransform = UnityUtil.SearchHierarchyForTransform(_sourceObject.transform, boneString);
                    if (boneTransform != null)
                    {
                        _sourceObject = boneTransform.gameObject;
                    }
                }
            }
            // When the target has a DynamicObject, the effect aims at its effect hit point rather
            // than its root.
            DynamicObject targetDynObject = _targetObject.GetComponent<DynamicObject>();
            if (targetDynObject)
            {
                _targetObject = targetDynObject.GetEffectHitPoint(transform).gameObject;
            }
            effectSettings.IsHomingMove = true;
            effectSettings.Target = _targetObject;
            effectSettings.Source = _sourceObject;
            effectSettings.MoveSpeed = _velocityUnitsPerSecond;
            if (_durationSecs > 0.0f)
            {
                effectSettings.DestroyTimeDelay = _durationSecs;
            }
        }
        else
        {
            // The wisp source is used only when the "WispIndex" argument parses as an integer.
            int wispIndex = -1;
            if (int.TryParse(UnityUtil.ExtractEffectArg(_effectArgs, "WispIndex"), out wispIndex))
            {
                _sourceObject = _sourceObject.GetComponentInChildren<WispEffect>().GetTransformAtWispIndex(wispIndex).gameObject;
            }
            ProjectileEffect projectileEffect = effectInst.GetComponent<ProjectileEffect>();
            if (projectileEffect == null)
            {
                projectileEffect = effectInst.AddComponent<ProjectileEffect>();
            }
            projectileEffect.SourceObject = _sourceObject;
            projectileEffect.TargetObject = _targetObject;
            projectileEffect.EffectArgs = _effectArgs;
            projectileEffect.VelocityUnitsPerSecond = _velocityUnitsPerSecond;
            if (_durationSecs > 0.0f)
            {
                // The projectile outlives its flight by the destroy delay. For example, a 2-second
                // duration with a 0.5-second delay gives a 2.5-second lifetime.
                projectileEffect.Lifetime = _durationSecs + _destroyDelaySecs;
            }
            // An empty flight sound leaves the ProjectileEffect's existing sound unchanged.
            if (_flightSound != "")
            {
                projectileEffect.FlightSound = _flightSound;
            }
        }

        // With "Orient" set to "2Loc", the yaw is Vector3.Angle between the two world position
        // vectors, taken from the origin.
        if (UnityUtil.ExtractEffectArg(_effectArgs, "Orient") == "2Loc")
        {
            effectInst.transform.eulerAngles = new Vector3(0, Vector3.Angle(_sourceObject.transform.position, _targetObject.transform.position), 0);
        }

        effectInst.transform.position = _sourceObject.transform.position;
        effectInst.SendMessage("InitEffect", _effectArgs, SendMessageOptions.DontRequireReceiver);
    }

    public void StopEffectAtLocation(string _effect, Vector3 _location, float _destroyDelay)
    {
        Debug.LogError("[ClientObjectManager::StopEffectAtLocation] NOT YET IMPLEMENTED!");
    }

    public void UpdateSurfacePositions() {
        updateSurfacesScheduled = true;
    }

    /// <summary>
    /// Builds an object immediately with Instantiate, adds the right instance component,
    /// initializes it from the entities and records it in objectLibrary. A repeated create for the
    /// current local player is treated as a blocked move to resync its position.
    /// </summary>
    void CreateObject(ulong _objectId, GameUser _gameUser, ComponentEntity[] _componentEntities)
    {
        if (objectLibrary.ContainsKey(_objectId))
        {
            if (GameObjectSingleton<ApplicationController>.Instance.Player != null && GameObjectSingleton<ApplicationController>.Instance.Player.ObjectId == _objectId)
            {
                MobilePositionEntity mobPosEntity = _componentEntities.FirstOrDefault(item => item is MobilePositionEntity) as MobilePositionEntity;
                // This assumes the repeated create carries a MobilePositionEntity; the resync uses
                // its start position, rotation and world container.
                GameObjectSingleton<ApplicationController>.Instance.Player.HandleBlockedMove(mobPosEntity.StartPos, (float)mobPosEntity.Rotation, mobPosEntity.WorldContainerId);
            }
        }
        else
        {
            BaseEntity baseEntity = FindEntity<BaseEntity>(_componentEntities);
            SharedPropertyEntity propEntity = _componentEntities.FirstOrDefault(item => item is SharedPropertyEntity) as SharedPropertyEntity;

            if(baseEntity == null)
            {
                // A create must carry a BaseEntity with exactly that runtime type, since
                // FindEntity matches exact types.
                throw new System.Exception("[ClientObjectManager::CreateObject] Create object request missing base entity ObjectId: " + _objectId);
            }

            // A client id above the library length makes the create return without an object or
            // any tracking.
            if(ClientObjectLibrary.Length < baseEntity.ClientId)
            {
                return;
            }

            GameObject newObj = null;
            GameObject clientObjPrefab = LoadClientObject((int)baseEntity.ClientId, baseEntity.CustomAssetBundle);

            // The missing-object prefab stands in so the object still exists and can receive
            // updates.
            if (clientObjPrefab == null)
            {
                Debug.LogError("Missing client Object ID: " + baseEntity.ClientId);
                clientObjPrefab = LoadMissingObject();
            }
            newObj = Instantiate(clientObjPrefab, Vector3.zero, default(Quaternion));
            
            newObj.name = "Object" + _objectId + "-" + baseEntity.Name;
            newObj.layer = 0;
            ClientObject clientObjComp = newObj.GetComponent<ClientObject>();
            if (clientObjComp == null)
            {
                Debug.LogError("Client Object missing ClientObject componenet ID: " + baseEntity.ClientId);
                return;
            }
            clientObjComp.ClientId = (int)baseEntity.ClientId;
            clientObjComp.CustomObjectLibrary = baseEntity.CustomAssetBundle;

            DynamicObject dynObjComp;
            // Component choice: Mobile prefabs get LocalPlayer for the local user or
            // MobileInstance otherwise, flagged as player when a user is attached. DoorObject
            // prefabs get DoorInstance. Objects whose properties include IsDestroyed get
            // DestructibleInstance, and everything else gets a plain DynamicObject.
            if (clientObjComp is Mobile)
            {
                MobileInstance mobile;
                if (_gameUser != null)
                {
                    if(_gameUser.IsLocal)
                    { 
                        LocalPlayer localPlayer = newObj.AddComponent<LocalPlayer>();
                        GameObjectSingleton<ApplicationController>.Instance.Player = localPlayer;

                        mobile = localPlayer;
                        allMobiles.Add(mobile);
                    }
                    else
                    {
                        mobile = newObj.AddComponent<MobileInstance>();
                        allMobiles.Add(mobile);
                    }

                    mobile.IsPlayer = true;
                    newObj.tag = "Player";
                }
                else
                {
                    mobile = newObj.AddComponent<MobileInstance>();
                    allMobiles.Add(mobile);
                }

                dynObjComp = mobile;
            }
            else if (clientObjComp is DoorObject)
            {
                dynObjComp = newObj.AddComponent<DoorInstance>();
            }
            else if (propEntity != null)
            {
                bool isDestructible = false;
                bool isWorldContainer = false;
                for (int j = 0; j < propEntity.ObjectProperties.Length; ++j)
                {
                    switch(propEntity.ObjectProperties[j].Name)
                    {
                        // The mere presence of an IsDestroyed property selects
                        // DestructibleInstance, whatever its value.
                        case "IsDestroyed":
                            isDestructible = true;
                            break;
                        case "WorldContainer":
                            isWorldContainer = ((SharedObjectPropertyBool)propEntity.ObjectProperties[j]).Value;
                            break;
                    }
                }

                if(isDestructible)
                {
                    dynObjComp = newObj.AddComponent<DestructibleInstance>();
                }
                else
                {
                    dynObjComp = newObj.AddComponent<DynamicObject>();
                }
            }
            else
            {
                dynObjComp = newObj.AddComponent<DynamicObject>();
            }
            
            // Every new object starts in allWorldObjects, and its later position updates move it
            // out when it is contained.
            allObjects.Add(dynObjComp);
            allWorldObjects.Add(dynObjComp);

            dynObjComp.ObjectId = _objectId;
            dynObjComp.Initialize(_objectId, _componentEntities);
            // A non-empty DisplayName property wins over the BaseEntity name.
            string displayName = dynObjComp.GetObjectProperty<string>("DisplayName");
            if (displayName != null && displayName != "")
            {
                dynObjComp.SetDisplayName(displayName);
            }
            else
            {
                dynObjComp.SetDisplayName(baseEntity.Name);
            }
            // If has Custom Asset Bundle. Check if in Resources, if not, set shaders to shaders from dependency bundle.
            if (!string.IsNullOrEmpty(baseEntity.CustomAssetBundle)) {
                AssetBundleShaderReplacement(dynObjComp.gameObject);
            }

            // The id is recorded only after initialization, so lookups and deferred updates never
            // find a half-built object.
            objectLibrary[_objectId] = newObj;


            Debug.Log("CREATE OBJECT " + dynObjComp.DisplayName + " " + newObj.transform.localPosition.ToString());

        }

    }

    /// <summary>
    /// Asynchronous twin of CreateObject: remote prefabs load through LoadClientObjectAsync,
    /// instances come from the pool, and an already present DynamicObject on a pooled instance is
    /// reused. A DESTROY during loading cancels the create.
    /// </summary>
    IEnumerator CreateObjectAsync(ulong _objectId, GameUser _gameUser, ComponentEntity[] _componentEntities)
    {
        if (objectLibrary.ContainsKey(_objectId))
        {
            if (GameObjectSingleton<ApplicationController>.Instance.Player != null && GameObjectSingleton<ApplicationController>.Instance.Player.ObjectId == _objectId) {
                MobilePositionEntity mobPosEntity = _componentEntities.FirstOrDefault(item => item is MobilePositionEntity) as MobilePositionEntity;
                GameObjectSingleton<ApplicationController>.Instance.Player.HandleBlockedMove(mobPosEntity.StartPos, (float)mobPosEntity.Rotation, mobPosEntity.WorldContainerId);
            }
        }
        else
        {
            BaseEntity baseEntity = FindEntity<BaseEntity>(_componentEntities);
            SharedPropertyEntity propEntity = _componentEntities.FirstOrDefault(item => item is SharedPropertyEntity) as SharedPropertyEntity;

            if (baseEntity == null)
            {
                throw new System.Exception("[ClientObjectManager::CreateObject] Create object request missing base entity ObjectId: " + _objectId);
            }

            if (ClientObjectLibrary.Length < baseEntity.ClientId)
            {
                yield break;
            }

            GameObject newObj = null;
            GameObject clientObjPrefab = null;
            // The local user's prefab loads synchronously, so its object is finished within this
            // coroutine's first step.
            if (_gameUser != null && _gameUser.IsLocal)
            {
                clientObjPrefab = LoadClientObject((int)baseEntity.ClientId, baseEntity.CustomAssetBundle);
            }
            else
            {
                // While the id is in loadingCreateIds, Update holds back this object's updates.
                loadingCreateIds.Add(_objectId);
                yield return LoadClientObjectAsync((int)baseEntity.ClientId, baseEntity.CustomAssetBundle, prefabReturned => clientObjPrefab = prefabReturned);
                // A DESTROY that came while the prefab loaded took the id out; the create is dropped.
                if (!loadingCreateIds.Remove(_objectId))
                {
                    yield break;
                }
            }

            if (clientObjPrefab == null)
            {
                Debug.LogError("Missing client Object ID: " + baseEntity.ClientId);
                clientObjPrefab = LoadMissingObject();
            }

            // Instances come from the pool keyed by object id, so a recycled GameObject may
            // already carry its DynamicObject from an earlier use.
            newObj = poolContainer.PoolInstantiate(_objectId, clientObjPrefab);
            
            newObj.name = "Object" + _objectId + "-" + baseEntity.Name;
            newObj.layer = 0;
            ClientObject clientObjComp = newObj.GetComponent<ClientObject>();
            if (clientObjComp == null)
            {
                Debug.LogError("Client Object missing ClientObject componenet ID: " + baseEntity.ClientId);
                yield break;
            }
            clientObjComp.ClientId = (int)baseEntity.ClientId;
            clientObjComp.CustomObjectLibrary = baseEntity.CustomAssetBundle;

            // A reused component keeps its type. Only mobiles need re-adding to allMobiles, since
            // the destroy paths removed them from every list.
            DynamicObject dynObjComp = newObj.GetComponent<DynamicObject>();
            if (dynObjComp == null)
            {
                if (clientObjComp is Mobile)
                {
                    MobileInstance mobile;
                    if (_gameUser != null)
                    {
                        if (_gameUser.IsLocal)
                        {
                            LocalPlayer localPlayer = newObj.AddComponent<LocalPlayer>();
                            GameObjectSingleton<ApplicationController>.Instance.Player = localPlayer;

                            mobile = localPlayer;
                            allMobiles.Add(mobile);
                        }
                        else
                        {
                            mobile = newObj.AddComponent<MobileInstance>();
                            allMobiles.Add(mobile);
                        }

                        mobile.IsPlayer = true;
                        newObj.tag = "Player";
                    }
                    else
                    {
                        mobile = newObj.AddComponent<MobileInstance>();
                        allMobiles.Add(mobile);
                    }

                    dynObjComp = mobile;
                }
                else if (clientObjComp is DoorObject)
                {
                    dynObjComp = newObj.AddComponent<DoorInstance>();
                }
                else if (propEntity != null)
                {
                    bool isDestructible = false;
                    bool isWorldContainer = false;
                    for (int j = 0; j < propEntity.ObjectProperties.Length; ++j)
                    {
                        switch (propEntity.ObjectProperties[j].Name)
                        {
                            case "IsDestroyed":
                                isDestructible = true;
                                break;
                            case "WorldContainer":
                                isWorldContainer = ((SharedObjectPropertyBool)propEntity.ObjectProperties[j]).Value;
                                break;
                        }
                    }

                    if (isDestructible)
                    {
                        dynObjComp = newObj.AddComponent<DestructibleInstance>();
                    }
                    else
                    {
                        dynObjComp = newObj.AddComponent<DynamicObject>();
                    }
                }
                else
                {
                    dynObjComp = newObj.AddComponent<DynamicObject>();
                }
            }
            else
            {
                MobileInstance mobile = dynObjComp as MobileInstance;
                if (mobile != null)
                {
                    allMobiles.Add(mobile);
                }
            }

            allObjects.Add(dynObjComp);
            allWorldObjects.Add(dynObjComp);

            dynObjComp.ObjectId = _objectId;
            dynObjComp.Initialize(_objectId, _componentEntities);
            string displayName = dynObjComp.GetObjectProperty<string>("DisplayName");
            if (displayName != null && displayName != "")
            {
                dynObjComp.SetDisplayName(displayName);
            }
            else
            {
                dynObjComp.SetDisplayName(baseEntity.Name);
            }
            // If has Custom Asset Bundle. Check if in Resources, if not, set shaders to shaders from dependency bundle.
            if (!string.IsNullOrEmpty(baseEntity.CustomAssetBundle))
            {
                AssetBundleShaderReplacement(dynObjComp.gameObject);
            }

            objectLibrary[_objectId] = newObj;
        }

    }

    /// <summary>
    /// Replaces each renderer's shared material shader with the one Shader.Find returns for the
    /// same name. Because the material is shared, every renderer using it is affected.
    /// </summary>
    public static void AssetBundleShaderReplacement(GameObject _equipmentObj) {
        Renderer[] renderers = _equipmentObj.GetComponentsInChildren<Renderer>();
        if (renderers == null) {
            return;
        }

        for (int renderIter = 0; renderIter < renderers.Length; ++renderIter) {
            if (renderers[renderIter].sharedMaterial != null) {
                renderers[renderIter].sharedMaterial.shader = Shader.Find(renderers[renderIter].sharedMaterial.shader.name);
            }
        }
    }

    /// <summary>
    /// Deactivates all walkable-surface world objects, snaps each to the new terrain, then
    /// reactivates them, so none is active while any surface position is recomputed. The Where is
    /// lazy and is re-evaluated in each loop.
    /// </summary>
    public void OnTerrainLoaded(MapDataTerrain terrainObj) {
        var worldObjs = AllWorldObjects.Where(item => item.HasWalkableSurface());
        foreach(var wObj in worldObjs)
        {
            wObj.gameObject.SetActive(false);
        }
        foreach(var wObj in worldObjs)
        {
            wObj.UpdateSurfacePosition();
        }
        foreach(var wObj in worldObjs)
        {
            wObj.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The container may not exist yet, so the coroutine keeps trying for a few frames.
    /// </summary>
    public void OpenContainer(ulong _containerId)
    {
        StartCoroutine(WaitForContainer(_containerId));
    }

    /// <summary>
    /// Objects already pending destroy are not found here, so a second DESTROY for the same id does
    /// nothing.
    /// </summary>
    public void DestroyObject(ulong _objectId, bool _forceImmediate)
    {
        DynamicObject obj = GetDynamicObjectById(_objectId);
        DestroyObject(obj, _forceImmediate);
    }

    /// <summary>
    /// Tears down tracking immediately: collision, equipment and lookup entries are removed first,
    /// so finds return null. The object itself is then destroyed now or after a deferral.
    /// </summary>
    public void DestroyObject(DynamicObject _obj, bool _forceImmediate)
    {
        if (_obj != null)
        {
            
            ClearCollisionEntriesForObject(_obj);
            if (_obj.IsEquipped && Instance != null)
            {
                MobileInstance parentMobile = Instance.GetDynamicObjectById(_obj.ContainerId) as MobileInstance;
                if (parentMobile != null)
                {
                    parentMobile.UnequipObject(_obj.ObjectId);
                }
            }

            objectLibrary.Remove(_obj.ObjectId);
            MobileInstance mobile = _obj as MobileInstance;
            if (mobile != null)
            {
                allMobiles.Remove(mobile);
            }
            allObjects.Remove(_obj);
            allWorldObjects.Remove(_obj);

            // Immediate destruction still honours the pool outside synchronous mode; pooled
            // objects return to their group instead of being destroyed.
            if (_forceImmediate)
            {
                if (LoadObjectsSynchronously)
                {
                    Destroy(_obj.gameObject);
                    return;
                }

                PoolGroupData poolData = _obj.GetComponent<PoolGroupData>();
                if (poolData != null)
                {
                    _obj.PoolOutObjectData();
                    poolContainer.PoolDestroy(poolData.groupID, poolData.gameObject);
                }
                else
                {
                    Destroy(_obj.gameObject);
                }
            }
            else
            {
                // The deferred path hides the object at once and queues it for Update's batched
                // destroy.
                _obj.PendingDestroy = true;
                _obj.gameObject.SetActive(false);

                var audioZone = _obj.gameObject.GetComponent<FMODAudioZone>();
                if (audioZone != null)
                {
                    // The audio zone's OnDestroy is called here directly, instead of waiting for
                    // the queued destroy to run.
                    audioZone.OnDestroy();
                }

                pendingDestroys.Enqueue(_obj.gameObject);
            }
        }
    }

    /// <summary>
    /// Checks once per frame for 10 frames and opens the container on every frame it is found, so
    /// SetOpen(true) can be called several times.
    /// </summary>
    IEnumerator WaitForContainer(ulong _objectId)
    {
        for(int i = 0; i < 10; ++i)
        {
            GameObject obj = Instance.GetObjectById(_objectId);
            if (obj != null)
            {
                ContainerObject containerObj = obj.GetComponent<ContainerObject>();

                if (containerObj != null)
                {
                    containerObj.SetOpen(true);
                }
            }
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Applies each entity in array order through componentUpdateHandlers. Objects that are unknown
    /// or pending destroy are skipped, and the update is discarded.
    /// </summary>
    void ProcessComponentUpdates(ulong _objectId, ComponentEntity[] _componentEntities)
    {
        DynamicObject dynObject = GetDynamicObjectById(_objectId);
        if (dynObject == null)
        {
            return;
        }

        // handle combined data
        foreach (ComponentEntity baseEntity in _componentEntities)
        {
            System.Type type = baseEntity.GetType();
            if (componentUpdateHandlers.ContainsKey(type))
            {
              componentUpdateHandlers[type](dynObject, baseEntity);
            }
        }
    }

    void ProcessBaseUpdate(DynamicObject _dynObject, ComponentEntity _entity)
    {
        // only update this area if it has been changed since the last update.
        BaseEntity baseEntity = (BaseEntity)_entity;
        // The appearance is swapped only when the client id differs; the other base fields are
        // overwritten on every update.
        if (_dynObject.ClientObjComp.ClientId != baseEntity.ClientId)
        {
            _dynObject.ChangeAppearance((int)baseEntity.ClientId, baseEntity.CustomAssetBundle);
        }
        _dynObject.IsCloaked = baseEntity.IsCloaked;
        _dynObject.Hue = (int)baseEntity.Hue;
        _dynObject.Color = UnityUtil.ConvertToColor(baseEntity.Color);
        UnityEngine.Vector3 scaleUpdate = UnityUtil.CreateFromVec3(baseEntity.Scale);

        // if not in container, update scale
        if (_dynObject.ContainerId == 0)
        {
            // Scale applies only to uncontained objects; contained ones keep their current scale.
            _dynObject.UpdateScale(baseEntity.Scale);
        }

        if (_dynObject.DisplayName != baseEntity.Name)
        {
            // A DisplayName property takes priority, so the entity name is applied only when that
            // property is null. The tooltip refreshes either way.
            if (_dynObject.GetObjectProperty<string>("DisplayName") == null)
            {
                _dynObject.SetDisplayName(baseEntity.Name);
            }
            _dynObject.RefreshTooltip();
        }
    }

    void ProcessCollisionUpdate(DynamicObject _dynObject, ComponentEntity _entity)
    {
        CollisionEntity collisionEntity = (CollisionEntity)_entity;
        // Replaces the local bounds, with null meaning none. Uncontained non-mobiles then rebuild
        // their dynamic collision entries from the new bounds.
        _dynObject.ClientObjComp.LocalCollisionBounds = collisionEntity.CollisionBounds == null ? new List<Rect3> () : collisionEntity.CollisionBounds.ToList ();
        bool isMobile = _dynObject as MobileInstance != null;
        if (_dynObject.ContainerId == 0 && !isMobile)
        {
            ClearCollisionEntriesForObject(_dynObject);
            AddCollisionEntriesFromServerBounds(_dynObject);
        }
    }

    void ProcessSharedPropertyUpdate(DynamicObject _dynObject, ComponentEntity _entity)
    {
        SharedPropertyEntity sharedPropEntity = (SharedPropertyEntity)_entity;

        Dictionary<string, object> clientProps = ConvertToClientProps(sharedPropEntity.ObjectProperties);
        bool propsChanged = false;
        foreach (KeyValuePair<string, object> entry in clientProps)
        {
            // object.Equals compares the boxed values and allows nulls. Only changed properties
            // are set and raise OnObjectPropertyChanged, and the tooltip refreshes once if any
            // changed.
            if (!object.Equals(_dynObject.GetObjectProperty(entry.Key), entry.Value))
            {
                _dynObject.SetObjectProperty(entry.Key, entry.Value);
                _dynObject.OnObjectPropertyChanged(entry.Key, entry.Value);
                propsChanged = true;
            }
        }

        if (propsChanged)
        {
            _dynObject.RefreshTooltip();
        }
    }

    void ProcessWorldPositionUpdate(DynamicObject _dynObject, ComponentEntity _entity)
    {
        WorldPositionEntity worldPosEntity = (WorldPositionEntity)_entity;
        UpdateObjectPosition(_dynObject, worldPosEntity.WorldPos, worldPosEntity.Rotation, worldPosEntity.ContainerId, worldPosEntity.IsEquipped, false);
    }

    void ProcessMobilePositionUpdate(DynamicObject _dynObject, ComponentEntity _entity)
    {
        MobilePositionEntity mobPosEntity = (MobilePositionEntity)_entity;

        MobileInstance mobileInst = _dynObject as MobileInstance;
        if (mobileInst == null)
        {
            throw new System.Exception("[ClientObjectManager::ProcessMobilePositionUpdate] Recieved mobile position update for non mobile object. ObjectId: " + _dynObject.ObjectId);
        }

        // An equipped mobile is positioned like an item: moved into the world at its start
        // position, using the rotation as yaw.
        if (mobileInst.IsEquipped)
        {
            UpdateObjectPosition(_dynObject, mobPosEntity.StartPos, new Vec3(0.0, mobPosEntity.Rotation, 0.0), 0, false, false);
        }
        else
        {
            mobileInst.UpdateMobileState(mobPosEntity.MovementType, mobPosEntity.FrozenState);

            // A non-empty path is followed by remote mobiles, and by the local player only when
            // ForcePlayer is set. Otherwise a blocked move snaps back to the start position.
            if (mobPosEntity.Path != null && mobPosEntity.Path.Length > 0 && (!mobileInst.IsLocalPlayer || mobPosEntity.ForcePlayer))
            {
                mobileInst.HandleMobileMove(mobPosEntity.Path.Select(item => UnityUtil.ConvertToClientPos(item, false)), mobPosEntity.MoveSpeedModifier, mobPosEntity.StartPos);
            }
            else if (mobPosEntity.WasBlocked)
            {
                mobileInst.HandleBlockedMove(mobPosEntity.StartPos, (float)mobPosEntity.Rotation, mobPosEntity.WorldContainerId);
            }
        }
    }

    void ProcessMobileUpdate(DynamicObject _dynObject, ComponentEntity _entity)
    {
        MobileEntity mobEntity = (MobileEntity)_entity;

        MobileInstance mobileInst = _dynObject as MobileInstance;
        if(mobileInst == null)
        {
            throw new System.Exception("[ClientObjectManager::ProcessMobileUpdate] Recieved mobile update for non mobile object. ObjectId: " + _dynObject.ObjectId);
        }

        // Each field is written only when it differs from the current value.
        if (mobileInst.MobileType != mobEntity.MobileType)
        {
            mobileInst.MobileType = mobEntity.MobileType;
        }

        if (mobileInst.MovementSpeed != mobEntity.MoveSpeedFeetPerSecond)
        {
            mobileInst.MovementSpeed = mobEntity.MoveSpeedFeetPerSecond;
        }
    }

    void ProcessObjectStatsUpdate(DynamicObject _dynObject, ComponentEntity _entity)
    {
        ObjectStatsEntity statsEntity = (ObjectStatsEntity)_entity;

        DestructibleInstance destObj = _dynObject as DestructibleInstance;
        // Stats reach only destructible objects; other objects ignore them.
        if (destObj == null)
        {
            return;
        }

        destObj.ProcessStatEntity(statsEntity);
    }

    /// <summary>
    /// Matches the exact runtime type, not subclasses, and returns the first match. A null array
    /// gives null.
    /// </summary>
    public static T FindEntity<T>(ComponentEntity[] _entities) where T : ComponentEntity
    {
        if(_entities != null)
        {
            return (T)_entities.FirstOrDefault(item => item.GetType() == typeof(T));
        }
        return null;
    }

    /// <summary>
    /// Flattens typed server properties to name-to-value pairs. Only string, bool, int and double
    /// types are converted, other property types are skipped, and a repeated name keeps the last
    /// value.
    /// </summary>
    public static Dictionary<string, object> ConvertToClientProps(SharedObjectProperty[] serverProps)
    {
        Dictionary<string, object> properties = new Dictionary<string, object>();

        foreach (SharedObjectProperty prop in serverProps)
        {
            if (prop.GetType() == typeof(ShardsMessages.RegionToClient.SharedObjectPropertyString))
            {
                properties[prop.Name] = ((ShardsMessages.RegionToClient.SharedObjectPropertyString)prop).Value;
            }
            else if(prop.GetType() == typeof(ShardsMessages.RegionToClient.SharedObjectPropertyBool))
            {
                properties[prop.Name] = ((ShardsMessages.RegionToClient.SharedObjectPropertyBool)prop).Value;
            }
            else if (prop.GetType() == typeof(ShardsMessages.RegionToClient.SharedObjectPropertyInt))
            {
                properties[prop.Name] = ((ShardsMessages.RegionToClient.SharedObjectPropertyInt)prop).Value;
            }
            else if (prop.GetType() == typeof(ShardsMessages.RegionToClient.SharedObjectPropertyDouble))
            {
                properties[prop.Name] = ((ShardsMessages.RegionToClient.SharedObjectPropertyDouble)prop).Value;
            }
        }

        return properties;
    }

    /// <summary>
    /// Copies the first EffectsLibrary prefab with the exact name to the origin and moves its whole
    /// hierarchy to the world particles layer. An unknown name logs a message and returns null.
    /// </summary>
    public GameObject InstantiateEffect(string _effect)
    {
        GameObject effect = EffectsLibrary.FirstOrDefault(item => item != null && item.name == _effect);
        if (effect == null)
        {
            Debug.Log("Failed to find requested effect: " + _effect);
            return null;
        }
        GameObject effectInst = Instantiate(effect, Vector3.zero, default(Quaternion));

        effectInst.SetLayerForEntireHierarchy(UnityUtil.WorldParticlesLayer);

        return effectInst;
    }

    public void ToggleNoDraws()
    {
        // Access levels other than "Mortal" and "Immortal" may toggle it. Each tracked object's
        // NoDraw component then re-evaluates its own visibility.
        if (GameObjectSingleton<ApplicationController>.Instance.AccessLevel != "Mortal" && GameObjectSingleton<ApplicationController>.Instance.AccessLevel != "Immortal")
        {
            showNoDraws = !showNoDraws;

            foreach(KeyValuePair<ulong, GameObject> kv in objectLibrary)
            {
                NoDraw noDrawComp = kv.Value.GetComponent<NoDraw>();
                if(noDrawComp != null)
                {
                    noDrawComp.UpdateVisibility();
                }
            }
        }
    }
}

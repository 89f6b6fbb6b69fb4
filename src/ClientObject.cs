using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CoreUtil.ShardEngineMath;
using UnityEngine;

// The prefab-side part of a world object. Objects made from server updates are linked to their
// DynamicObject; map-placed objects have none and register themselves as permanent objects.
public class ClientObject : MonoBehaviour
{
    public enum ObjectCategory
    {
        None,
        Weapons,
        Armor,
        Clothing,
        Consumables,
        Resources,
        Tools,
        Furniture,
        Structures
    }

    public int ClientId;
    public int PermanentId;
    public string CustomObjectLibrary = "";
    public ObjectCategory Category = ObjectCategory.None;

    #region Sound and Surface

    public string FMODAudioPath = "";
    public string OptionalFMODFootstepPath = "";
    public string SurfaceType = "";

    #endregion

    #region Interaction and Display

    public bool NoInteract;
    public bool HideObjectHandle;
    public bool PlacementSurface;
    public bool PreventHueChange;
    public bool doNotTransparent;
    public Shader CloakedShader;

    #endregion

    [HideInInspector]
    public List<Rect3> LocalCollisionBounds = new List<Rect3>();

    [SerializeField]
    private bool collisionEnabled = true;

    private const float c_RegisterRetrySecs = 0.25f;

    private DynamicObject dynamicInst;
    private bool isRegisteredPermanent;

    // A second ClientObject on the same object (the EquipmentObject of a mount) is not linked by
    // the object manager, so it finds the instance itself.
    public DynamicObject DynamicInst
    {
        get
        {
            if (dynamicInst == null)
            {
                dynamicInst = GetComponent<DynamicObject>();
            }
            return dynamicInst;
        }
        set { dynamicInst = value; }
    }

    public bool IsPermanent
    {
        // True when no DynamicObject was linked or found on this object.
        get { return DynamicInst == null; }
    }

    public bool CollisionEnabled
    {
        get { return collisionEnabled; }
    }

    public bool InteractionDisabled
    {
        get { return DynamicInst != null ? DynamicInst.InteractionDisabled : NoInteract; }
    }

    public string HoverCursor
    {
        get { return DynamicInst != null ? DynamicInst.HoverCursor : null; }
    }

    protected virtual void Start()
    {
        if (IsPermanent)
        {
            StartCoroutine(RegisterPermanentObject());
        }
    }

    protected virtual void OnDestroy()
    {
        // Only registered objects are removed. One destroyed while still waiting for the manager
        // was never added.
        if (isRegisteredPermanent && ClientObjectManager.Instance != null)
        {
            ClientObjectManager.Instance.RemovePermanentObject(this);
        }
    }

    // Map objects can load before the object manager exists, so registration waits for it.
    private IEnumerator RegisterPermanentObject()
    {
        while (ClientObjectManager.Instance == null || MapData.Instance == null)
        {
            yield return new WaitForSeconds(c_RegisterRetrySecs);
        }

        // DynamicInst may have been linked while waiting. The flag keeps a second run from adding
        // the object twice.
        if (IsPermanent && !isRegisteredPermanent)
        {
            isRegisteredPermanent = true;
            ClientObjectManager.Instance.AddPermanentObject(this);
        }
    }

    public void HandleClick()
    {
        if (DynamicInst != null)
        {
            DynamicInst.HandleClick();
        }
    }

    public void SetCollisionEnabled(bool _enabled)
    {
        // An unchanged state returns early, so entries are never added or cleared twice in a row.
        if (collisionEnabled == _enabled)
        {
            return;
        }

        ClientObjectManager manager = ClientObjectManager.Instance;
        if (_enabled)
        {
            collisionEnabled = true;
            // Without a manager or map only the flag changes, and no entries are added now.
            if (manager != null && manager.CollisionPathMap != null)
            {
                manager.AddPermanentObjectCollisionEntries(this);
            }
        }
        else
        {
            // This mirrors the enable branch: the flag is true whenever entries for this object
            // are added or cleared.
            if (manager != null && manager.CollisionPathMap != null)
            {
                manager.ClearCollisionEntriesForPermanentObject(this);
            }
            collisionEnabled = false;
        }
    }

    // Bounds of the "Collider" boxes relative to this object's position, in server axes.
    public void CalculateCollisionBounds()
    {
        // Only the position is taken out. The object's rotation and scale stay baked into the
        // offsets, since the corners are world vertices. Example: a corner at server (12, 0, 7) on
        // an object at (10, 0, 5) gives (2, 0, 2).
        Vec3 origin = UnityUtil.ConvertToServerPos(transform.position, false);

        // Only children named exactly "Collider" count, inactive ones included. Each box must
        // yield eight corners for Rect3.
        LocalCollisionBounds = GetComponentsInChildren<BoxCollider>(true)
            .Where(item => item.gameObject.name == "Collider")
            .Select(item => new Rect3(UnityUtil.GetColliderWorldVertexPositions(item.transform, new Bounds(item.center, item.size))
                .Select(point => new Vec3(point.X - origin.X, point.Y - origin.Y, point.Z - origin.Z))
                .ToArray()))
            .ToList();
    }
}

using Assets.Scripts.Modeling;
using ShardsXML;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A wrapper to the modelling API for building asset placement previews.
/// </summary>
public class PlacementPreview : MonoBehaviour
{
    public int ClientId = 0;
    public string CustomAssetBundle;
    public Vector3 rotation;
    public Vector3 scale;

    private GameObject previewObject;

    /// <summary>
    /// Keeps the root at the origin, so the child's local position set in Update is measured from
    /// there.
    /// </summary>
    private void Start()
    {
        transform.position = Vector3.zero;
        gameObject.name = "PlacementPreview";

        GameObject obj = ClientObjectManager.Instance.LoadClientObject(ClientId, CustomAssetBundle);

        if (obj == null)
        {
            // Falls back to the placeholder model when the requested client object cannot be
            // loaded.
            obj = ClientObjectManager.Instance.LoadMissingObject();
        }

        if (obj != null)
        {
            previewObject = Instantiate(obj, Vector3.zero,
            new Quaternion());
            previewObject.transform.parent = transform;
            previewObject.transform.localRotation = Quaternion.Euler(rotation);
            previewObject.transform.localScale = scale;

            ClientObject ccObj = previewObject.GetComponent<ClientObject>();
            DynamicObject dymcObj = null;
            // Uses Unity's object-to-bool conversion, so this is true only when the ClientObject
            // is a Mobile.
            if (ccObj as Mobile)
            {
                dymcObj = previewObject.AddComponent<MobileInstance>();
            }
            else
            {
                dymcObj = previewObject.AddComponent<DynamicObject>();
            }
            // Links the client object component and the added dynamic instance in both directions.
            dymcObj.ClientObjComp = ccObj;
            ccObj.DynamicInst = dymcObj;

            if (previewObject.transform.Find("Model") != null)
            {
                UnityUtil.SetRendererLayerRecursively(previewObject, UnityUtil.MobilesLayer);
            }
            foreach (Renderer renderer in previewObject.GetComponentsInChildren<Renderer>())
            {
                renderer.castShadows = false;
                renderer.receiveShadows = false;
            }

            // Only structures get a plot outline; other categories stop here.
            if (ccObj.Category != ClientObject.ObjectCategory.Structures)
            {
                return;
            }

            List<BoxCollider> bounds = new List<BoxCollider>();

            // Searches under this root for "ObjectBounds". Its parent is treated as the model
            // whose ObjectBounds colliders make up the plot.
            var boundsParent = TransformExtension.FindChildByRecursive(transform, "ObjectBounds");

            if (boundsParent.TryGetComponent(out BoxCollider boxCollider))
            {
                bounds.Add(boxCollider);
            }

            // This also picks up the collider found above; encapsulating the same bounds twice
            // leaves the total unchanged.
            foreach(var bound in boundsParent.parent.GetComponentsInChildren<BoxCollider>())
            {
                if (bound.name == "ObjectBounds")
                {
                    bounds.Add(bound);
                }
            }
            EncapInBounds(bounds.ToArray(), boundsParent.parent);
        }
    }

    //Runs through each collider in the model's children, encapsulates them in a total that the
    //plot uses to determine its size.
    private void EncapInBounds(BoxCollider[] colliders, Transform parent)
    {
        //This basically calls an extension that encapsulates all the colliders in one empty bounds
        Bounds totalBounds = default(Bounds);
        // An empty array creates no holder and no outline.
        if (colliders == null || colliders.Length < 1) return;
        bool firstCheck = true;

        for (int i = 0; i < colliders.Length; i++)
        {
            // The first bounds seeds the total, so the default zero-size bounds at the origin is
            // never encapsulated.
            if (firstCheck == true)
            {
                // Collider.bounds are world-space boxes taken during Start, before Update moves
                // the preview.
                totalBounds = colliders[i].bounds;
                firstCheck = false;
            }
            else
            {
                totalBounds.Encapsulate(colliders[i].bounds);
            }
        }

        //Create a Game Object for the total bounds
        GameObject boundsHolder = new GameObject("TotalBounds");
        // The box is kept only as data, so the surface ray passes it.
        boundsHolder.layer = UnityUtil.NoPickLayer;
        //Parent it to this gameobject
        boundsHolder.transform.SetParent(parent);
        // Keeps the holder's local x and z and places it 0.95 below its parent.
        boundsHolder.transform.localPosition = new Vector3(boundsHolder.transform.localPosition.x, -0.95f, boundsHolder.transform.localPosition.z);
        //Give it our overall Total Bounds as its size & center offset
        var col = boundsHolder.AddComponent<BoxCollider>();
        col.size = totalBounds.size;
        col.center = totalBounds.center;
        //Create a border around the bounds to give an idea of the plots size
        CreateHull(boundsHolder.transform, col.bounds);
    }
    private static void CreateHull(Transform parent, Bounds totalBounds)
    {
        //It's outlined with 4 planed facing north, south, east and west
        float wallThickness = 0.1f; //Wall goes this far off the plot bounds itself
        // Walls sit just inside the bounds edge. With extents.x 5 and thickness 0.1, the east wall
        // centre is 4.95 from the bounds centre and the wall spans 4.9 to 5.0.
        float width = wallThickness * 0.5f;
        Bounds[] wallBoxs = new Bounds[4];
        wallBoxs[0] = new Bounds(totalBounds.center + new Vector3(totalBounds.extents.x - width, 0, 0), new Vector3(wallThickness, totalBounds.size.y, totalBounds.size.z));
        wallBoxs[1] = new Bounds(totalBounds.center + new Vector3(-totalBounds.extents.x + width, 0, 0), new Vector3(wallThickness, totalBounds.size.y, totalBounds.size.z));
        wallBoxs[2] = new Bounds(totalBounds.center + new Vector3(0, 0, totalBounds.extents.z - width), new Vector3(totalBounds.size.x, totalBounds.size.y, wallThickness));
        wallBoxs[3] = new Bounds(totalBounds.center + new Vector3(0, 0, -totalBounds.extents.z + width), new Vector3(totalBounds.size.x, totalBounds.size.y, wallThickness));

        // The prefab must exist at this Resources path. Each copy is scaled to its wall's
        // footprint with a fixed height of 2.
        UnityEngine.Object previewWall = Resources.Load("Prefabs/WorldObjects/Buildings/PlotBoundPreview");
        for(int i = 0; i < 4; i++)
        {
            var preview = Instantiate(previewWall, parent) as GameObject;
            preview.transform.localPosition = new Vector3(wallBoxs[i].center.x, 0, wallBoxs[i].center.z);
            preview.transform.localScale = new Vector3(wallBoxs[i].size.x, 2, wallBoxs[i].size.z);
        }
    }
    private void Update()
    {
        //GetSurfaceHit
        RaycastHit cameraToMouseHit;
        // Needs a camera tagged MainCamera.
        UnityUtil.GetSurfaceHit(Camera.main.ScreenPointToRay(Input.mousePosition), out cameraToMouseHit, UnityUtil.SurfaceType.All);
        
        //Snap to mouse position
        previewObject.transform.localPosition = cameraToMouseHit.point;
    }
}

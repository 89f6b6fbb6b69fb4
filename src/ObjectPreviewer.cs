/*
 * Builds standalone preview copies of client objects from an ObjectAppearance, parents them under
 * this object, and stores them by string key so they can be shown, hidden or destroyed later.
 * CreateInternal loads the prefab by client ID, attaches a MobileInstance or DynamicObject, and
 * applies colour, hue and variation. For mobiles it also builds and equips each item recursively.
 * Create always destroys any earlier object under the same key first.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectPreviewer : MonoBehaviour
{
    public ClientObjectManager ClientObjectLibraryPrefab;
    /// <summary>
    /// Holds only the root preview objects, by key; equipment built for them lives under its mobile
    /// instead.
    /// </summary>
    private Dictionary<string, ClientObject> PreviewObjects = new Dictionary<string, ClientObject>();
    
    public class ObjectAppearance
    {
        public uint ClientId = 0;
        public uint Color = 0;
        public uint Hue = 0;
        public Vector3 Scale;
        public string Variation = null;
        public List<ObjectAppearance> EquippedObjects = new List<ObjectAppearance>();
    }

    public void Create(string _identifier, ObjectAppearance _appearance)
    {
        // Clearing the key first keeps Add from throwing on a duplicate and frees the old object.
        Destroy(_identifier);

        // If CreateInternal fails, nothing is stored under the key.
        ClientObject previewObj = CreateInternal(_appearance, this.transform);
        if (previewObj != null)
        {
            PreviewObjects.Add(_identifier, previewObj);
        }
    }

    public ClientObject CreateInternal(ObjectAppearance _appearance, Transform _parent)
    {
        GameObject clientObj = ClientObjectLibraryPrefab.LoadClientObject((int)_appearance.ClientId, null);

        if (clientObj == null)
        {
            Debug.LogError("Missing client Object ID: " + _appearance.ClientId);

            return null;
        }

        GameObject rawObj = Instantiate(clientObj);

        // Only the root GameObject's layer is set here; Unity does not apply it to children.
        rawObj.layer = this.gameObject.layer;
        rawObj.transform.parent = _parent;
        rawObj.transform.localScale = _appearance.Scale;
        rawObj.transform.localPosition = Vector3.zero;
        rawObj.transform.rotation = new Quaternion();

        ClientObject clientObjComp = rawObj.GetComponent<ClientObject>();
        DynamicObject dynInstComp = null;
        MobileInstance mobileInst = null;

        // Mobile prefabs get a MobileInstance so equipment can be attached, and everything else
        // gets a plain DynamicObject. The two components then point at each other.
        if ( clientObjComp is Mobile )
        {
            mobileInst = rawObj.AddComponent<MobileInstance>();
            dynInstComp = mobileInst;
        }
        else
        {
            dynInstComp = rawObj.AddComponent<DynamicObject>();
        }

        dynInstComp.ClientObjComp = clientObjComp;
        clientObjComp.DynamicInst = dynInstComp;

        dynInstComp.Color = UnityUtil.ConvertToColor(_appearance.Color);
        dynInstComp.Hue = (int)_appearance.Hue;

        if ( !string.IsNullOrEmpty( _appearance.Variation ) )
        {
            dynInstComp.SetObjectProperty("Variation", _appearance.Variation);
        }

        // Equipment is built only for mobiles, and InitializePreview runs before any item is
        // equipped.
        if (clientObjComp != null && _appearance.EquippedObjects != null && mobileInst != null)
        {
            mobileInst.InitializePreview();

            foreach (ObjectAppearance curEquip in _appearance.EquippedObjects)
            {
                // Each item is built recursively under the mobile; an item with a missing ID logs
                // an error and is skipped.
                ClientObject equipObj = CreateInternal(curEquip, rawObj.transform);

                if (equipObj != null)
                {
                    EquipmentObject equipObject = equipObj.GetComponent<EquipmentObject>();
                    // Mounts are kept but deactivated, and other items are equipped. Items without
                    // an EquipmentObject stay as plain children.
                    if ( equipObject != null && equipObject.EquipmentSlot != "Mount" )
	                {
                        mobileInst.EquipObject(equipObj.GetComponent<EquipmentObject>());                    
	                }
                    else if (equipObject != null && equipObject.EquipmentSlot == "Mount")
                    {
                       equipObject.gameObject.SetActive( false );
                    }
                }
            }
        }

        return clientObjComp;
    }

    public void Hide(string _identifier)
    {
        // Unknown keys are ignored by Hide, Show and Destroy.
        if ( PreviewObjects.ContainsKey(_identifier) )
         {
            PreviewObjects[_identifier].gameObject.SetActive(false);
        }
    }

    public void HideAll()
    {
        foreach (var curObj in PreviewObjects.Values)
        {
            curObj.gameObject.SetActive(false);
        }
    }

    public void Show(string _identifier)
    {
        if ( PreviewObjects.ContainsKey(_identifier) )
         {
            PreviewObjects[_identifier].gameObject.SetActive(true);
        }
    }

    public void Destroy(string _identifier)
    {
        if ( PreviewObjects.ContainsKey(_identifier) )
         {
            // Removing the entry keeps later lookups from returning the destroyed object.
            GameObject.Destroy(PreviewObjects[_identifier].gameObject);

            PreviewObjects.Remove(_identifier);
        }
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

// Prefab data of an item that can be worn: its slot, grip, mount bone and the model shown on each
// kind of wearer.
public class EquipmentObject : ClientObject
{
    public enum WeaponGripTypes
    {
        None,
        OneHanded,
        TwoHanded,
        Spear,
        Bow
    }

    /// <summary>
    /// Serializable so the array can be edited in the inspector.
    /// </summary>
    [Serializable]
    public class WearerPrefab
    {
        public int WearerClientId;
        public GameObject Prefab;
    }

    public string EquipmentSlot = "";
    public WeaponGripTypes WeaponGrip = WeaponGripTypes.None;
    public string EquipmentMaterial = "";
    public bool HideTorch;

    public string MountBone = "";
    public Vector3 MountBoneOffset;

    public GameObject DefaultPrefab;
    public WearerPrefab[] WearerPrefabs;

    [HideInInspector]
    public List<Transform> EquipmentWindowMeshTrans = new List<Transform>();

    private Transform equipmentMeshTrans;

    public Transform EquipmentMeshTrans
    {
        get { return equipmentMeshTrans; }
        set { equipmentMeshTrans = value; }
    }

    public ulong ObjectId
    {
        get
        {
            // 0 when there is no DynamicObject, as for map-placed objects.
            return DynamicInst != null ? DynamicInst.ObjectId : 0;
        }
    }

    /// <summary>
    /// The first entry matching the wearer with a prefab wins. Null entries and entries without a
    /// prefab are skipped, and DefaultPrefab, possibly null, is the fallback.
    /// </summary>
    public GameObject GetPrefabForClientId(int _wearerClientId)
    {
        if (WearerPrefabs != null)
        {
            foreach (WearerPrefab wearerPrefab in WearerPrefabs)
            {
                if (wearerPrefab != null && wearerPrefab.WearerClientId == _wearerClientId && wearerPrefab.Prefab != null)
                {
                    return wearerPrefab.Prefab;
                }
            }
        }
        return DefaultPrefab;
    }
}

using UnityEngine;

// Marks a client object prefab as pooled: its instances are kept for reuse in this group.
public class PoolGroupData : MonoBehaviour
{
    public int groupID;
}

using System.Collections.Generic;
using UnityEngine;

// Keeps destroyed instances of pooled prefabs (those carrying PoolGroupData) hidden for reuse, at
// most a fixed number per group.
public class PoolContainer
{
    private readonly int maxPerGroup;
    /// <summary>
    /// Keyed by group id, which is PoolGroupData.groupID, or the prefab's instance id when groupID
    /// is 0.
    /// </summary>
    private readonly Dictionary<int, Stack<GameObject>> groups = new Dictionary<int, Stack<GameObject>>();
    private Transform poolRoot;

    public PoolContainer(int _maxPerGroup)
    {
        maxPerGroup = _maxPerGroup;
    }

    public GameObject PoolInstantiate(ulong _objectId, GameObject _prefab)
    {
        PoolGroupData prefabGroup = _prefab.GetComponent<PoolGroupData>();
        if (prefabGroup == null)
        {
            return Object.Instantiate(_prefab);
        }

        // The id is written back onto new instances so their group can be read from the object
        // later.
        int groupId = prefabGroup.groupID != 0 ? prefabGroup.groupID : _prefab.GetInstanceID();
        Stack<GameObject> group;
        if (groups.TryGetValue(groupId, out group))
        {
            while (group.Count > 0)
            {
                GameObject pooled = group.Pop();
                // Unity's null check skips pooled objects destroyed elsewhere; they are popped and
                // dropped.
                if (pooled != null)
                {
                    pooled.transform.parent = null;
                    pooled.SetActive(true);
                    return pooled;
                }
            }
        }

        GameObject newObj = Object.Instantiate(_prefab);
        newObj.GetComponent<PoolGroupData>().groupID = groupId;
        return newObj;
    }

    public void PoolDestroy(int _groupId, GameObject _obj)
    {
        if (_obj == null)
        {
            return;
        }

        Stack<GameObject> group;
        if (!groups.TryGetValue(_groupId, out group))
        {
            group = new Stack<GameObject>();
            groups[_groupId] = group;
        }

        // Past the cap the object is destroyed. A cap of 0 or less keeps nothing.
        if (group.Count >= maxPerGroup)
        {
            Object.Destroy(_obj);
            return;
        }

        if (poolRoot == null)
        {
            // Created on first use and created again if it has been destroyed since.
            poolRoot = new GameObject("ObjectPool").transform;
        }
        _obj.SetActive(false);
        _obj.transform.parent = poolRoot;
        group.Push(_obj);
    }
}

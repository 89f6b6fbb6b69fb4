using System;
using System.Collections.Generic;
using UnityEngine;

// Token: 0x0200011C RID: 284
public class WispEffect : MonoBehaviour
{
	// Token: 0x06000776 RID: 1910 RVA: 0x00032A8D File Offset: 0x00030C8D
	private void OnEnable()
	{
	}

	// Token: 0x06000777 RID: 1911 RVA: 0x00032A90 File Offset: 0x00030C90
	private void Update()
	{
		// Resetting world rotation each frame keeps the wisps from turning with their parent.
		base.transform.rotation = Quaternion.identity;
		for (int i = 0; i < this.wispEffectRoots.Length; i++)
		{
			this.wispEffectRoots[i].rotation = Quaternion.identity;
		}
	}

	// Token: 0x06000778 RID: 1912 RVA: 0x0000AC48 File Offset: 0x00008E48
	public void Init(DynamicObject _dynamicObject)
	{
		this.dynObjectSource = _dynamicObject;
	}

	// Token: 0x06000779 RID: 1913 RVA: 0x0000AC51 File Offset: 0x00008E51
	public Transform GetTransformAtWispIndex(int _wispIndex)
	{
		// The index is 1-based; 0 or anything above the root count throws.
		return this.wispEffectRoots[_wispIndex - 1];
	}

	// Token: 0x0600077A RID: 1914 RVA: 0x0000AC5D File Offset: 0x00008E5D
	public static WispEffect InstantiateWispEffect(DynamicObject _dynamicObject)
	{
		// The prefab is spawned at the object's position and then parented to it, so it follows
		// the object.
		WispEffect component = UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/Effects/WispBaseEffect"), _dynamicObject.transform.position, Quaternion.identity).GetComponent<WispEffect>();
		component.transform.SetParent(_dynamicObject.transform);
		return component;
	}

	// Token: 0x04000785 RID: 1925
	public static Dictionary<DynamicObject, WispEffect> Instances;

	// Token: 0x04000786 RID: 1926
	[SerializeField]
	private Transform[] wispEffectRoots;

	// Token: 0x04000787 RID: 1927
	private DynamicObject dynObjectSource;
}

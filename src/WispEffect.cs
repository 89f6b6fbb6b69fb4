/*
 * Spawns the base wisp effect prefab under a DynamicObject and gives access to its wisp root
 * transforms. Every frame it resets its own world rotation and that of each root, so the wisps do
 * not turn with the object that carries them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WispEffect : MonoBehaviour
{
	private void OnEnable()
	{
	}

	private void Update()
	{
		base.transform.rotation = Quaternion.identity;
		for (int i = 0; i < this.wispEffectRoots.Length; i++)
		{
			this.wispEffectRoots[i].rotation = Quaternion.identity;
		}
	}

	public void Init(DynamicObject _dynamicObject)
	{
		this.dynObjectSource = _dynamicObject;
	}

	public Transform GetTransformAtWispIndex(int _wispIndex)
	{
		// Wisp indices start at 1, so index 1 returns the first root.
		return this.wispEffectRoots[_wispIndex - 1];
	}

	public static WispEffect InstantiateWispEffect(DynamicObject _dynamicObject)
	{
		WispEffect component = UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/Effects/WispBaseEffect"), _dynamicObject.transform.position, Quaternion.identity).GetComponent<WispEffect>();
		// SetParent keeps the world position, so the effect stays at the object's position, where
		// it was spawned.
		component.transform.SetParent(_dynamicObject.transform);
		return component;
	}

	public static Dictionary<DynamicObject, WispEffect> Instances;

	[SerializeField]
	private Transform[] wispEffectRoots;

	private DynamicObject dynObjectSource;
}

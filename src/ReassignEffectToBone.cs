/*
 * Moves ObjToReassign onto a named effect point found under this object's grandparent and owns it
 * from then on.
 */
using System;
using UnityEngine;

public class ReassignEffectToBone : MonoBehaviour
{
	private void Start()
	{
		if (base.transform.parent == null)
		{
			return;
		}
		Debug.Log("Attempting to attach effect to parent");
		Transform transform = UnityUtil.SearchHierarchyForTransform(base.transform.parent.parent, this.EffectPointName);
		if (transform != null)
		{
			// The object is placed exactly at the point, with zero local position.
			this.ObjToReassign.parent = transform;
			this.ObjToReassign.localPosition = Vector3.zero;
			this.ObjToReassign.localRotation = new Quaternion(0f, 0f, 0f, 0f);
		}
	}

	private void OnDestroy()
	{
		if (this.ObjToReassign != null)
		{
			// The reassigned object lives outside this hierarchy, so it is destroyed here together
			// with this component.
			UnityEngine.Object.Destroy(this.ObjToReassign.gameObject);
		}
	}

	public string EffectPointName;

	public Transform ObjToReassign;
}

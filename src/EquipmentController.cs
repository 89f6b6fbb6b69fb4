/*
 * Attaches equipment objects to the character under this transform and detaches them again.
 * OnEquip binds the equipment's skinned renderers to the character's bones through BoneMap. It
 * then lets each MeshReplacement hide the meshes it replaces. It also hides any new skinned mesh
 * that a replacement anywhere under this object's parent lists, and moves ManualBoneMap objects
 * onto bones. OnUnequip reverses the replacements and the bone moves. CanShowEquipment is the
 * check to run before equipping.
 */
using System;
using System.Linq;
using UnityEngine;

public class EquipmentController : MonoBehaviour
{
	/// <summary>
	/// A skinned mesh is allowed only if this rig uses the human rig, or if the slot is listed in
	/// SkinnedOverride. After that, an item with a ManualBoneMap also needs its root bone to exist
	/// under this transform.
	/// </summary>
	public bool CanShowEquipment(GameObject _meshGameObj, string _equipSlot)
	{
		SkinnedMeshRenderer skinnedMesh = _meshGameObj.GetComponentInChildren<SkinnedMeshRenderer>();
		if (skinnedMesh != null)
		{
			if (!this.UsesHumanRig)
			{
				if (this.SkinnedOverride == null || !this.SkinnedOverride.Contains(_equipSlot))
				{
					return false;
				}
			}
		}
		ManualBoneMap boneMap = _meshGameObj.GetComponentInChildren<ManualBoneMap>();
		return boneMap == null || boneMap.GetRootBoneTrans(base.transform) != null;
	}

	public void OnEquip(GameObject equipmentObj)
	{
		SkinnedMeshRenderer[] skinnedMeshes = equipmentObj.transform.GetComponentsInChildren<SkinnedMeshRenderer>();
		foreach (SkinnedMeshRenderer skinnedMeshRenderer in skinnedMeshes)
		{
			BoneMap boneMap = skinnedMeshRenderer.GetComponent<BoneMap>();
			if (boneMap != null)
			{
				// The bones are bound before the replacement runs on the same renderer, so a
				// BoneMap that deactivates its object does so first.
				boneMap.Load(base.transform, skinnedMeshRenderer);
			}
			MeshReplacement meshReplacement = skinnedMeshRenderer.GetComponent<MeshReplacement>();
			if (meshReplacement != null)
			{
				meshReplacement.OnEquip(base.transform);
			}
		}
		foreach (MeshRenderer meshRenderer in equipmentObj.transform.GetComponentsInChildren<MeshRenderer>())
		{
			MeshReplacement meshReplacement = meshRenderer.GetComponent<MeshReplacement>();
			if (meshReplacement != null)
			{
				meshReplacement.OnEquip(base.transform);
			}
		}
		// This searches from the parent, not from this transform, so it needs a parent. It also
		// finds replacements on sibling objects and on the equipment just added.
		MeshReplacement[] meshReplacements = base.transform.parent.GetComponentsInChildren<MeshReplacement>();
		int j = 0;
		while (j < meshReplacements.Length)
		{
			MeshReplacement meshReplace = meshReplacements[j];
			// A new skinned mesh is hidden when any replacement other than its own component lists
			// its name. For example, a replacement naming "Hair" hides a new mesh called "Hair".
			foreach (SkinnedMeshRenderer obj in skinnedMeshes.Where((SkinnedMeshRenderer item) => item.transform != meshReplace.transform && meshReplace.Hides(item.transform)))
			{
				obj.gameObject.SetActive(false);
			}
			j++;
		}
		ManualBoneMap[] components = equipmentObj.GetComponents<ManualBoneMap>();
		if (components != null && components.Length > 0)
		{
			foreach (ManualBoneMap manualBoneMap in components)
			{
				manualBoneMap.OnEquip(base.transform);
			}
		}
	}

	/// <summary>
	/// Unlike OnEquip, ManualBoneMap objects are moved back before the MeshRenderer replacements
	/// are undone.
	/// </summary>
	public void OnUnequip(GameObject equipmentObj)
	{
		foreach (SkinnedMeshRenderer skinnedMeshRenderer in equipmentObj.transform.GetComponentsInChildren<SkinnedMeshRenderer>())
		{
			MeshReplacement meshReplacement = skinnedMeshRenderer.GetComponent<MeshReplacement>();
			if (meshReplacement != null)
			{
				meshReplacement.OnUnequip(base.transform);
			}
		}
		ManualBoneMap[] components = equipmentObj.GetComponents<ManualBoneMap>();
		if (components != null && components.Length > 0)
		{
			foreach (ManualBoneMap manualBoneMap in components)
			{
				manualBoneMap.OnUnequip(base.transform);
			}
		}
		foreach (MeshRenderer meshRenderer in equipmentObj.transform.GetComponentsInChildren<MeshRenderer>())
		{
			MeshReplacement meshReplacement = meshRenderer.GetComponent<MeshReplacement>();
			if (meshReplacement != null)
			{
				meshReplacement.OnUnequip(base.transform);
			}
		}
	}

	public bool UsesHumanRig;

	public string[] SkinnedOverride;
}

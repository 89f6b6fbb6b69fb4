using System;
using System.Linq;
using UnityEngine;

public class EquipmentController : MonoBehaviour
{
	public bool CanShowEquipment(GameObject _meshGameObj, string _equipSlot)
	{
		SkinnedMeshRenderer componentInChildren = _meshGameObj.GetComponentInChildren<SkinnedMeshRenderer>();
		if (componentInChildren != null)
		{
			// A skinned mesh on a non-human rig is shown only if its slot appears in
			// SkinnedOverride.
			if (!this.UsesHumanRig)
			{
				if (this.SkinnedOverride == null || !this.SkinnedOverride.Contains(_equipSlot))
				{
					return false;
				}
			}
		}
		ManualBoneMap componentInChildren2 = _meshGameObj.GetComponentInChildren<ManualBoneMap>();
		// It passes when there is no ManualBoneMap, or when that map's root bone can be found
		// under this character.
		return !(componentInChildren2 != null) || !(componentInChildren2.GetRootBoneTrans(base.transform) == null);
	}

	public void OnEquip(GameObject equipmentObj)
	{
		SkinnedMeshRenderer[] componentsInChildren = equipmentObj.transform.GetComponentsInChildren<SkinnedMeshRenderer>();
		foreach (SkinnedMeshRenderer skinnedMeshRenderer in componentsInChildren)
		{
			BoneMap component = skinnedMeshRenderer.GetComponent<BoneMap>();
			if (component != null)
			{
				// Bones are bound before replacements run, while this character is the search
				// root.
				component.Load(base.transform, skinnedMeshRenderer);
			}
			MeshReplacement component2 = skinnedMeshRenderer.GetComponent<MeshReplacement>();
			if (component2 != null)
			{
				component2.OnEquip(base.transform);
			}
		}
		foreach (MeshRenderer meshRenderer in equipmentObj.transform.GetComponentsInChildren<MeshRenderer>())
		{
			MeshReplacement component3 = meshRenderer.GetComponent<MeshReplacement>();
			if (component3 != null)
			{
				component3.OnEquip(base.transform);
			}
		}
		// The search covers the whole parent, so meshes hidden by gear already worn also hide
		// parts of the new equipment.
		MeshReplacement[] componentsInChildren3 = base.transform.parent.GetComponentsInChildren<MeshReplacement>();
		int j = 0;
		while (j < componentsInChildren3.Length)
		{
			MeshReplacement meshReplace = componentsInChildren3[j];
			// A replacement never hides its own renderer.
			foreach (SkinnedMeshRenderer obj in componentsInChildren.Where((SkinnedMeshRenderer item) => item.transform != meshReplace.transform && meshReplace.Hides(item.transform)))
			{
				obj.gameObject.SetActive(false);
			}
			j++;
		}
		// Only the equipment root is checked for ManualBoneMap components, not its children.
		ManualBoneMap[] components = equipmentObj.GetComponents<ManualBoneMap>();
		if (components != null && components.Length > 0)
		{
			foreach (ManualBoneMap manualBoneMap in components)
			{
				manualBoneMap.OnEquip(base.transform);
			}
		}
	}

	public void OnUnequip(GameObject equipmentObj)
	{
		// The unequip order differs from equip: the bone maps return objects before MeshRenderer
		// replacements are undone.
		foreach (SkinnedMeshRenderer skinnedMeshRenderer in equipmentObj.transform.GetComponentsInChildren<SkinnedMeshRenderer>())
		{
			MeshReplacement component = skinnedMeshRenderer.GetComponent<MeshReplacement>();
			if (component != null)
			{
				component.OnUnequip(base.transform);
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
			MeshReplacement component2 = meshRenderer.GetComponent<MeshReplacement>();
			if (component2 != null)
			{
				component2.OnUnequip(base.transform);
			}
		}
	}

	public bool UsesHumanRig;

	public string[] SkinnedOverride;
}

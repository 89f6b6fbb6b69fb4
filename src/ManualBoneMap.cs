/*
 * Moves chosen objects onto a named bone of a character when equipped and back under this object
 * when unequipped. The bone name comes from the RootBones enum, or from the RootBone string when
 * the enum is ManualEntry.
 */
using System.Linq;
using UnityEngine;

public class ManualBoneMap : MonoBehaviour
{
	public Transform GetRootBoneTrans(Transform objectRoot)
	{
		string text = this.RootBone;
		// Any enum value other than ManualEntry is used as the bone name exactly as spelled. For
		// example, Bone_R_Attach_Weapon looks for a transform with that name.
		if (this.RootBoneType != ManualBoneMap.RootBones.ManualEntry)
		{
			text = this.RootBoneType.ToString();
		}
		if (text != null && text != "")
		{
			return UnityUtil.SearchHierarchyForTransform(objectRoot, text);
		}
		return null;
	}

	public void OnEquip(Transform objectRoot)
	{
		Transform rootBoneTrans = this.GetRootBoneTrans(objectRoot);
		if (rootBoneTrans != null)
		{
			foreach (GameObject gameObject in this.ObjectsToReassign)
			{
				if (gameObject != null)
				{
					Vector3 localPosition = gameObject.transform.localPosition;
					Quaternion localRotation = gameObject.transform.localRotation;
					Vector3 localScale = gameObject.transform.localScale;
					// The local position, rotation and scale are saved and then restored, so each
					// object keeps the same offset from the bone that it had from its old parent.
					gameObject.transform.parent = rootBoneTrans;
					gameObject.transform.localPosition = localPosition;
					gameObject.transform.localRotation = localRotation;
					gameObject.transform.localScale = localScale;
				}
			}
			return;
		}
		// If the bone cannot be found, this object is deactivated instead.
		base.gameObject.SetActive(false);
	}

	public void OnUnequip(Transform objectRoot)
	{
		foreach (GameObject gameObject in this.ObjectsToReassign.Where((GameObject item) => item != null))
		{
			// Setting parent keeps the world pose, so the local offsets are not put back to what
			// they were before equipping.
			gameObject.transform.parent = base.transform;
		}
	}

	public ManualBoneMap.RootBones RootBoneType;

	public string RootBone;

	public GameObject[] ObjectsToReassign;

	public enum RootBones
	{
		ManualEntry,
		Bip001,
		Bone_Attach_Bow,
		Bone_Attach_HeavyWeapon,
		Bone_Attach_Shield,
		Bone_Attach_Staff,
		Bone_L_Attach_Weapon,
		Bone_L_Attach_Generic,
		Bone_L_Hand_VFX,
		Bone_R_Attach_Weapon,
		Bone_R_Attach_Generic,
		Bone_R_Hand_VFX,
		Bone_Attach_Orb
	}
}

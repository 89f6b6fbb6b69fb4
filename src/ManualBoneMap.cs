using System.Linq;
using UnityEngine;

// Token: 0x0200023C RID: 572
public class ManualBoneMap : MonoBehaviour
{
	// Token: 0x06000F07 RID: 3847 RVA: 0x00045C70 File Offset: 0x00043E70
	public Transform GetRootBoneTrans(Transform objectRoot)
	{
		string text = this.RootBone;
		// A named enum value is used as the bone name itself; the RootBone text counts only for
		// ManualEntry.
		if (this.RootBoneType != ManualBoneMap.RootBones.ManualEntry)
		{
			text = this.RootBoneType.ToString();
		}
		// Null or empty text means there is no bone, and callers treat that as a failure.
		if (text != null && text != "")
		{
			return UnityUtil.SearchHierarchyForTransform(objectRoot, text);
		}
		return null;
	}

	// Token: 0x06000F08 RID: 3848 RVA: 0x00045CC0 File Offset: 0x00043EC0
	public void OnEquip(Transform objectRoot)
	{
		Transform rootBoneTrans = this.GetRootBoneTrans(objectRoot);
		if (rootBoneTrans != null)
		{
			foreach (GameObject gameObject in this.ObjectsToReassign)
			{
				if (gameObject != null)
				{
					// Local transform values are saved before reparenting and restored after, so
					// the prefab's offset now applies relative to the bone.
					Vector3 localPosition = gameObject.transform.localPosition;
					Quaternion localRotation = gameObject.transform.localRotation;
					Vector3 localScale = gameObject.transform.localScale;
					gameObject.transform.parent = rootBoneTrans;
					gameObject.transform.localPosition = localPosition;
					gameObject.transform.localRotation = localRotation;
					gameObject.transform.localScale = localScale;
				}
			}
			return;
		}
		// With no bone found this map's object is disabled and nothing is moved.
		base.gameObject.SetActive(false);
	}

	// Token: 0x06000F09 RID: 3849 RVA: 0x00045D7C File Offset: 0x00043F7C
	public void OnUnequip(Transform objectRoot)
	{
		foreach (GameObject gameObject in this.ObjectsToReassign.Where((GameObject item) => item != null))
		{
			// The objects go back under this map without their transforms being restored;
			// ObjectsToReassign must not be null.
			gameObject.transform.parent = base.transform;
		}
	}

	public ManualBoneMap.RootBones RootBoneType;

	public string RootBone;

	public GameObject[] ObjectsToReassign;

	// Token: 0x020006BE RID: 1726
	public enum RootBones
	{
		// Token: 0x04001CF0 RID: 7408
		ManualEntry,
		// Token: 0x04001CF1 RID: 7409
		Bip001,
		// Token: 0x04001CF2 RID: 7410
		Bone_Attach_Bow,
		// Token: 0x04001CF3 RID: 7411
		Bone_Attach_HeavyWeapon,
		// Token: 0x04001CF4 RID: 7412
		Bone_Attach_Shield,
		// Token: 0x04001CF5 RID: 7413
		Bone_Attach_Staff,
		// Token: 0x04001CF6 RID: 7414
		Bone_L_Attach_Weapon,
		// Token: 0x04001CF7 RID: 7415
		Bone_L_Attach_Generic,
		// Token: 0x04001CF8 RID: 7416
		Bone_L_Hand_VFX,
		// Token: 0x04001CF9 RID: 7417
		Bone_R_Attach_Weapon,
		// Token: 0x04001CFA RID: 7418
		Bone_R_Attach_Generic,
		// Token: 0x04001CFB RID: 7419
		Bone_R_Hand_VFX,
		// Token: 0x04001CFC RID: 7420
		Bone_Attach_Orb
	}
}

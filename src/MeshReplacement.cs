/*
 * Lets a mesh hide other meshes of a character by name while it is equipped. On equip, every
 * transform under the root whose name is in ReplaceMeshes is deactivated. On unequip, one match
 * per name is reactivated. Hides applies the same exact-name test to a single transform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MeshReplacement : MonoBehaviour
{
	public void OnEquip(Transform objectRoot)
	{
		this.DoReplacement(objectRoot, false);
	}

	public void OnUnequip(Transform objectRoot)
	{
		this.DoReplacement(objectRoot, true);
	}

	public bool Hides(Transform otherSkinnedMesh)
	{
		foreach (string b in this.ReplaceMeshes)
		{
			if (otherSkinnedMesh.name == b)
			{
				return true;
			}
		}
		return false;
	}

	private void DoReplacement(Transform objectRoot, bool isActive)
	{
		if (this.ReplaceMeshes != null)
		{
			foreach (string value in this.ReplaceMeshes)
			{
				IEnumerable<Transform> objArray = from item in UnityUtil.SearchHierarchyForTransforms(objectRoot, value)
				where item != null && item != base.transform
				select item;
				if (!isActive)
				{
					foreach (Transform transform in objArray)
					{
						transform.gameObject.SetActive(false);
					}
				}
				else
				{
					// Only one match per name is reactivated. One whose parent's name contains
					// "Equipment" is preferred; otherwise the first match is used.
					Transform transform2 = (from item in objArray
					where item.parent.name.Contains("Equipment")
					select item).FirstOrDefault<Transform>();
					if (transform2 != null)
					{
						transform2.gameObject.SetActive(true);
					}
					else
					{
						Transform transform3 = (from item in objArray
						select item).FirstOrDefault<Transform>();
						if (transform3 != null)
						{
							transform3.gameObject.SetActive(true);
						}
					}
				}
			}
		}
	}

	public string[] ReplaceMeshes;
}

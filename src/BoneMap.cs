/*
 * Attaches a skinned renderer to a character's bones by name. Load looks up RootBone and each name
 * in Bones under the given root, then assigns them to the renderer. If any name is missing, this
 * object is deactivated.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoneMap : MonoBehaviour
{
	public void Load(Transform objectRoot, SkinnedMeshRenderer skinnedRenderer)
	{
		if (this.RootBone != null && this.RootBone != "")
		{
			Transform transform = UnityUtil.SearchHierarchyForTransform(objectRoot, this.RootBone);
			if (transform != null)
			{
				skinnedRenderer.rootBone = transform;
			}
			else
			{
				base.gameObject.SetActive(false);
			}
		}
		if (this.Bones != null)
		{
			List<Transform> list = new List<Transform>();
			foreach (string text in this.Bones)
			{
				Transform transform2 = UnityUtil.SearchHierarchyForTransform(objectRoot, text);
				if (transform2 != null)
				{
					list.Add(transform2);
				}
				else
				{
					base.gameObject.SetActive(false);
				}
			}
			// Names that were not found are skipped, so this array can be shorter than Bones and
			// the entries after a gap shift down.
			skinnedRenderer.bones = list.ToArray();
		}
	}

	public string RootBone;

	public string[] Bones;
}

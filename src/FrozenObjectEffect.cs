/*
 * Applies a frost material to every renderer under this object's parent on Start, either replacing
 * each renderer's material or appending frost as an extra one, and undoes that on destroy.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

public class FrozenObjectEffect : MonoBehaviour 
{
	public Material frostMat;
	public bool isReplace;

	private Renderer[] myRenderers;
	private Material[] oldMaterials;

	//==============================================================================================================================
	//	MONOBEHAVIOR METHODS
	//==============================================================================================================================

	private void Start()
	{
		Transform targetObj = transform.parent;
		myRenderers = targetObj.GetComponentsInChildren<Renderer>();
		oldMaterials = new Material[myRenderers.Length];
		for (int i = 0; i < myRenderers.Length; i++)
		{
			if (isReplace)
			{
				// The replaced material is kept at the renderer's index so that OnDestroy can put
				// it back.
				oldMaterials[i] = myRenderers[i].material;
				myRenderers[i].material = frostMat;
			}
			else
			{
				myRenderers[i].materials = myRenderers[i].materials.Concat(new [] { frostMat }).ToArray();
			}
		}
	}

	void OnDestroy()
	{
		Transform targetObj = transform.parent;
		for (int i = 0; i < myRenderers.Length; i++)
		{
			if (isReplace)
			{
				myRenderers[i].material = oldMaterials[i];
			}
			else
			{
				// Drops the last material, which assumes the frost material appended in Start is
				// still last.
				myRenderers[i].materials = myRenderers[i].materials.Take(myRenderers[i].materials.Length - 1).ToArray();
			}
		}
	}
}

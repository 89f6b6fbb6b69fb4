/*
 * Swaps the first renderer under the parent for an outline material in weaponColor while this
 * effect exists, and puts the saved material back when the effect is destroyed.
 */
using UnityEngine;

public class ChargedWeaponEffect : MonoBehaviour
{
	private void Start()
	{
		Transform parent = base.transform.parent;
		this.equipRenderer = parent.GetComponentInChildren<Renderer>();
		// Saved so OnDestroy can restore it. The new material reuses its main texture.
		this.oldMat = this.equipRenderer.material;
		Material material = new Material(Shader.Find("Custom/weapon_outline"));
		material.SetTexture("_Diffuse", this.oldMat.mainTexture);
		material.SetColor("_OutlineColor", this.weaponColor);
		material.SetFloat("_MinOutline", 0.01f);
		material.SetFloat("_MaxOutline", 0.05f);
		this.equipRenderer.material = material;
	}

	private void OnDestroy()
	{
		if (this.equipRenderer != null)
		{
			this.equipRenderer.material = this.oldMat;
		}
	}

	public Color weaponColor = Color.red;

	private Renderer equipRenderer;

	private Material oldMat;
}

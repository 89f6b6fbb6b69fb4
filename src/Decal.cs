/*
 * Spawns decals from a template and grows each toward a target size. The scale eases out over
 * AnimLength, and the width measured at spawn converts size into a scale factor.
 */
using System;
using UnityEngine;

public class Decal : MonoBehaviour
{
	public static Decal Create(double Range, GameObject DecalTemplate)
	{
		Decal result = null;
		if (DecalTemplate != null)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(DecalTemplate);
			result = gameObject.GetComponent<Decal>();
			result.name = "DecalInstance";
			if (result.GetComponent<Renderer>() != null)
			{
				// Half the rendered width in world units, taken at spawn scale as the size
				// baseline.
				result.OriginalRange = result.GetComponent<Renderer>().bounds.extents.x;
			}
			gameObject.SetActive(true);
			result.SetSize((float)Range);
		}
		return result;
	}

	public void Update()
	{
		// Clamping before the weight is computed makes the last frame land exactly on TargetSize.
		if (this.AnimTime > this.AnimLength)
		{
			this.AnimTime = this.AnimLength;
		}
		float weight = this.AnimTime / this.AnimLength;
		weight = Decal.DecelerateInterpolator(weight);
		// Eased weight: a linear weight of 0.5 gives 1 - 0.5 * 0.5 = 0.75. Each animation starts
		// from InitialSize, not from CurrentSize.
		this.CurrentSize = this.InitialSize + (this.TargetSize - this.InitialSize) * weight;
		this.AnimTime += Time.deltaTime;
		base.transform.localScale = new Vector3(this.CurrentSize / this.OriginalRange, base.transform.localScale.y, this.CurrentSize / this.OriginalRange);
	}

	public static float DecelerateInterpolator(float weight)
	{
		return (float)(1f - (1f - weight) * (1f - weight));
	}

	public void SetSize(float S)
	{
		this.TargetSize = S;
		this.AnimTime = 0f;
	}

	public void Destroy()
	{
		UnityEngine.Object.Destroy(base.gameObject);
	}

	public float InitialSize = 1f;

	public float CurrentSize = 1f;

	public float TargetSize = 1f;

	public float OriginalRange;

	public float AnimLength = 0.5f;

	public float AnimTime;
}

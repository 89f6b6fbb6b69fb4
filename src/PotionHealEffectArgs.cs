/*
 * Sets the start color of the particle system on targetObj, or on this object when targetObj is
 * unset, from an optional Color effect argument.
 */
using UnityEngine;
using CoreUtil;

public class PotionHealEffectArgs : MonoBehaviour 
{
	public Transform targetObj;

	private void InitEffect(string _effectArgs)
	{
		string colorArg = UnityUtil.ExtractEffectArg(_effectArgs, "Color");
		if (colorArg != null)
		{
			Transform trans = targetObj;
			if (trans == null)
			{
				trans = transform;
			}

			ParticleSystem.MainModule part = trans.GetComponent<ParticleSystem>().main;
			part.startColor = NGUIText.ParseColor(colorArg);
		}
	}
}

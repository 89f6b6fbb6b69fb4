/*
 * Dims each torch light by how close other torches are, and lets the local player's torch turn on
 * hard shadows for nearby torches. All instances share the static dimmers list, joined in Start
 * and left in OnDestroy, and shadowCastingDimmers, which only the local player's dimmer changes.
 */
using Assets.Scripts.Modeling;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TorchDimmer : MonoBehaviour
{
	static List<TorchDimmer> dimmers = new List<TorchDimmer>();
	public Light TorchSource;
	public float distanceMax = 5.0f;
	public float intensityMultiplier = 1.0f;
	public float minIntensity = 2.0f;

	static int maxDynamicShadows = 7;
	static List<TorchDimmer> shadowCastingDimmers = new List<TorchDimmer>();

	float initialIntensity;
	bool isLocalPlayer;

	void Start()
	{
		dimmers.Add(this);

		initialIntensity = TorchSource.intensity;
		isLocalPlayer = (bool)base.transform.root.GetComponent<LocalPlayer>();
		if (isLocalPlayer)
		{
			TorchSource.shadows = LightShadows.Hard;
		}
	}

	void OnDestroy()
	{
		dimmers.Remove(this);
		shadowCastingDimmers.Remove(this);
	}
	
	void Update()
	{
		float intensity = initialIntensity;

		foreach (TorchDimmer dimmer in dimmers)
		{
			if (dimmer == this)
			{
				continue;
			}
			// Distance is measured in the horizontal plane, ignoring height.
			float dist = Vector3.Distance(Vector3.ProjectOnPlane(dimmer.transform.position, Vector3.up), Vector3.ProjectOnPlane(base.transform.position, Vector3.up));
			if (dist < distanceMax)
			{
				// Each nearer torch subtracts (distanceMax - dist) * intensityMultiplier: with
				// intensity 8, range 5 and multiplier 1, one torch 3 away gives 6; two torches 1
				// away give 0, which the clamp below raises to minIntensity 2.
				intensity -= ((distanceMax - dist) * intensityMultiplier);
				// A new torch is added while the list holds 7 or fewer.
				if (isLocalPlayer && !shadowCastingDimmers.Contains(dimmer) && shadowCastingDimmers.Count <= maxDynamicShadows)
				{
					shadowCastingDimmers.Add(dimmer);
					dimmer.TorchSource.shadows = LightShadows.Hard;
				}
			}
			else
			{
				if (isLocalPlayer && shadowCastingDimmers.Contains(dimmer))
				{
					shadowCastingDimmers.Remove(dimmer);
					dimmer.TorchSource.shadows = LightShadows.None;
				}
			}
		}
		intensity = Mathf.Max(minIntensity, intensity);

		TorchSource.intensity = intensity;
	}
}

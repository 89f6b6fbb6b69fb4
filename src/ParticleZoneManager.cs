/*
 * Singleton that each frame picks the registered particle zone with the greatest weight at the
 * player's position, deactivates every other zone and then activates the chosen one.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticleZoneManager : MonoBehaviour
{
	public List<ParticleZone> ParticleZones = new List<ParticleZone>();

	private static ParticleZoneManager instance;

	public static ParticleZoneManager Instance
	{
		get { return instance; }
	}

	//==============================================================================================================================
	//	MONOBEHAVIOR METHODS
	//==============================================================================================================================

	void Awake()
	{
		// The last manager to wake replaces any earlier one.
		instance = this;
	}

	//==============================================================================================================================

	void Update()
	{
		ParticleZone effectiveZone = null;
		float maxWeight = 0f;

		for (int i = 0; i < ParticleZones.Count; i++)
		{
			ParticleZone zone = ParticleZones[i];
			float weight = zone.GetZoneWeight(ApplicationController.Instance.Player.transform.position);

			// The comparison is strictly greater, so ties keep the earlier zone, and a player
			// outside all zones leaves none chosen and every zone deactivated.
			if (weight > maxWeight)
			{
				effectiveZone = zone;
				maxWeight = weight;
			}
		}

		for (int i = 0; i < ParticleZones.Count; i++)
		{
			if (ParticleZones[i] != effectiveZone)
			{
				ParticleZones[i].DeactivateEffect();
			}
		}
		
		if (effectiveZone != null)
		{
			effectiveZone.ActivateEffect();
		}
	}
}

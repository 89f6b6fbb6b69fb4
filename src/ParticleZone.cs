/*
 * Registers itself with ParticleZoneManager, which switches it on and off. When switched on, it
 * creates or reuses a particle effect at the local player's hit point named Ground and enables
 * emission on each particle system in it.
 */
using UnityEngine;

public class ParticleZone : EffectZone
{
	public GameObject EffectPrefab;

	private GameObject effectInstance;
	private ParticleSystem[] effectInstanceParticles;
	private LocalPlayer localPlayer;

	private Transform effectPoint;
	private bool particleZoneActive;

	//==============================================================================================================================
	//	MONOBEHAVIOR METHODS
	//==============================================================================================================================

	protected override void Start()
	{
		base.Start();
		localPlayer = ApplicationController.Instance.Player;

	    // The check avoids a duplicate entry in the shared list.
	    if (!ParticleZoneManager.Instance.ParticleZones.Contains(this))
	    {
	        ParticleZoneManager.Instance.ParticleZones.Add(this);
	    }
	}

	void Update()
	{

	}

	//==============================================================================================================================
	//	METHODS
	//==============================================================================================================================

	public void ActivateEffect()
	{
	    // The flag makes repeated calls cheap, since the manager calls this every frame for the
	    // chosen zone.
	    if (particleZoneActive)
	    {
	        return;
	    }

	    if (effectInstance == null)
		{
			effectInstance = GetEffect();
		}

		if (effectInstanceParticles == null)
		{
			effectInstanceParticles = GetParticleSystems();
		}

		// With no prefab or no effect object there is nothing to play, and the zone stays inactive
		// so that later calls retry.
		if (effectInstanceParticles == null)
		{
			return;
		}

		foreach (ParticleSystem effectPart in effectInstanceParticles)
		{
			effectPart.Play();
			var emissionMod = effectPart.emission;
			emissionMod.enabled = true;
		}

		particleZoneActive = true;
	}

	//==============================================================================================================================

	public void DeactivateEffect()
	{
	    if (!particleZoneActive)
	    {
	        return;
	    }

	    if (effectInstance == null)
		{
			effectInstance = GetEffect();
		}

		if (effectInstanceParticles == null)
		{
			effectInstanceParticles = GetParticleSystems();
		}

		foreach (ParticleSystem effectPart in effectInstanceParticles)
		{
			var emissionMod = effectPart.emission;
			// Only emission stops, so particles already emitted finish their lifetime and the
			// effect object stays.
			emissionMod.enabled = false;
		}

		particleZoneActive = false;
	}

	//==============================================================================================================================
	//	INTERNAL METHODS
	//==============================================================================================================================

	private GameObject GetEffect()
	{
        if (localPlayer == null)
        {
            localPlayer = ApplicationController.Instance.Player;
        }

	    if (EffectPrefab == null)
	    {
	        return null;
	    }

	    if (effectPoint == null)
		{
			// The hit point is looked up once and then kept for the zone's lifetime.
			effectPoint = localPlayer.GetEffectHitPoint(null, "Ground");
		}

		// A transform named after the prefab under the hit point is reused before a new instance
		// is created.
		Transform effect = UnityUtil.SearchHierarchyForTransform(effectPoint, EffectPrefab.name);
		if (effect == null)
		{
			effect = ((GameObject)Instantiate(EffectPrefab, effectPoint)).transform;
		}
		
		// Snaps the effect onto the hit point, whether it was found or created.
		effect.localPosition = Vector3.zero;

		return effect.gameObject;
	}

	//==============================================================================================================================

	private ParticleSystem[] GetParticleSystems()
	{
		// Returns null before any effect exists, which ActivateEffect treats as nothing to play.
		if (effectInstance == null)
		{
			return null;
		}

		return effectInstance.GetComponentsInChildren<ParticleSystem>();
	}
}

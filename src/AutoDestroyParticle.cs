/*
 * Destroys a particle effect object once its lifetime runs out or once all its particle systems
 * have died. Start caches the child particle systems, records the start time and starts coroutine
 * timers that destroy the object and stop emitters early. It also fits child fade, curve and
 * gradient components to the lifetime. OnEnable uses the shared start time to resume or end those
 * timers after the object was disabled. KillEffect lets other code end the effect early.
 */
using System;
using System.Collections;
using UnityEngine;

public class AutoDestroyParticle : MonoBehaviour
{
	private float endTime
	{
		get
		{
			return this.startTime + this.Lifetime;
		}
	}

	private void OnEnable()
	{
		// The first OnEnable comes before Start and only marks init. Disabling the object stops
		// its coroutines, so a later enable after the lifetime has passed kills the effect at
		// once, and an earlier one starts the destroy and emitter timers again for the time left.
		if (!this.init)
		{
			this.init = true;
			return;
		}
		if (this.Lifetime > 0f && Time.time > this.endTime)
		{
			base.StopAllCoroutines();
			this.KillEffect(0f);
		}
		else if (this.Lifetime > 0f && this.ps != null)
		{
			// A non-null ps shows that Start has run. Example: with Lifetime 4, re-enabling 1
			// second after start makes the new destroy timer wait 3 seconds.
			this.StartTimers(Time.time - this.startTime);
		}
	}

	// Starts the destroy and emitter timers for what is left after _elapsed seconds of Lifetime.
	private void StartTimers(float _elapsed)
	{
		base.StartCoroutine(this._WaitForSecondsThenDestroy(this.Lifetime - _elapsed));
		// With a fraction of 1 or more, no timer stops the emitters, and they emit until the
		// object is destroyed.
		if (this.EmitterLifetimePct < 1f)
		{
			foreach (ParticleSystem ps in base.transform.GetComponentsInChildren<ParticleSystem>())
			{
				// Emission stops in time for the last particles to live out their start lifetime,
				// and by the set fraction of Lifetime at the latest. For example, Lifetime 4,
				// startLifetime 1 and fraction 0.5 give min(3, 2) = 2 seconds.
				float duration = Mathf.Min(this.Lifetime - ps.startLifetime, this.Lifetime * this.EmitterLifetimePct);
				base.StartCoroutine(this._WaitForSecondsThenStopEmitter(duration - _elapsed, ps));
			}
		}
	}

	private void Start()
	{
		// Cached once, so Update watches only these systems.
		this.ps = base.transform.GetComponentsInChildren<ParticleSystem>();
		if (this.Lifetime > 0f)
		{
			this.startTime = Time.time;
			this.StartTimers(0f);
			foreach (FadeInOutShaderColor fadeInOutShaderColor in base.transform.GetComponentsInChildren<FadeInOutShaderColor>())
			{
				if (fadeInOutShaderColor.FadeOutSpeed != 0f)
				{
					// Fades with zero fade-out speed are skipped. If fade-in plus fade-out fit
					// within Lifetime, the delay fills the gap: Lifetime 4, in 1 and out 1 give
					// delay 2. Otherwise each fade gets half of Lifetime.
					if (fadeInOutShaderColor.FadeInSpeed + fadeInOutShaderColor.FadeOutSpeed < this.Lifetime)
					{
						fadeInOutShaderColor.FadeOutDelay = this.Lifetime - (fadeInOutShaderColor.FadeInSpeed + fadeInOutShaderColor.FadeOutSpeed);
					}
					else
					{
						fadeInOutShaderColor.FadeInSpeed = this.Lifetime / 2f;
						fadeInOutShaderColor.FadeOutSpeed = this.Lifetime / 2f;
						fadeInOutShaderColor.FadeOutDelay = 0f;
					}
				}
			}
			foreach (LineRendererFadeInOut lineRendererFadeInOut in base.transform.GetComponentsInChildren<LineRendererFadeInOut>())
			{
				if (lineRendererFadeInOut.FadeOutSpeed != 0f)
				{
					if (lineRendererFadeInOut.FadeInSpeed + lineRendererFadeInOut.FadeOutSpeed < this.Lifetime)
					{
						lineRendererFadeInOut.FadeOutDelay = this.Lifetime - (lineRendererFadeInOut.FadeInSpeed + lineRendererFadeInOut.FadeOutSpeed);
					}
					else
					{
						lineRendererFadeInOut.FadeInSpeed = this.Lifetime / 2f;
						lineRendererFadeInOut.FadeOutSpeed = this.Lifetime / 2f;
						lineRendererFadeInOut.FadeOutDelay = 0f;
					}
					lineRendererFadeInOut.Init();
				}
			}
			// Curves and gradients are stretched so their time span equals Lifetime.
			RFX4_ShaderFloatCurve[] floatCurves = base.GetComponentsInChildren<RFX4_ShaderFloatCurve>();
			for (int k = 0; k < floatCurves.Length; k++)
			{
				floatCurves[k].GraphTimeMultiplier = this.Lifetime;
			}
			RFX4_ShaderColorGradient[] colorGradients = base.GetComponentsInChildren<RFX4_ShaderColorGradient>();
			for (int l = 0; l < colorGradients.Length; l++)
			{
				colorGradients[l].TimeMultiplier = this.Lifetime;
			}
		}
	}

	private void Update()
	{
		// Runs whatever the Lifetime, so an effect with Lifetime 0 and no timers is still removed
		// once every cached system stops being alive.
		if (this.ps != null && this.ps.Length > 0)
		{
			bool allDead = true;
			for (int i = 0; i < this.ps.Length; i++)
			{
				if (this.ps[i].IsAlive())
				{
					allDead = false;
				}
			}
			if (allDead)
			{
				UnityEngine.Object.Destroy(base.gameObject);
			}
		}
	}

	public void KillEffect(float fadeTime)
	{
		foreach (ParticleSystem particleSystem in base.transform.GetComponentsInChildren<ParticleSystem>())
		{
			// Emission and looping are turned off so existing particles can finish during
			// fadeTime, unless Update destroys the object sooner.
			particleSystem.enableEmission = false;
			particleSystem.loop = false;
		}
		base.StartCoroutine(this._WaitForSecondsThenDestroy(fadeTime));
		FMODPlayEnvironmentSound component = base.GetComponent<FMODPlayEnvironmentSound>();
		if (component != null)
		{
			component.StopSound();
		}
	}

	private IEnumerator _WaitForSecondsThenDestroy(float duration)
	{
		yield return new WaitForSeconds(duration);
		UnityEngine.Object.Destroy(base.gameObject);
		yield break;
	}

	private IEnumerator _WaitForSecondsThenStopEmitter(float duration, ParticleSystem ps)
	{
		yield return new WaitForSeconds(duration);
		ps.enableEmission = false;
		yield break;
	}

	public float Lifetime;

	public float EmitterLifetimePct = 0.5f;

	private ParticleSystem[] ps;

	private float startTime;

	private bool init;
}

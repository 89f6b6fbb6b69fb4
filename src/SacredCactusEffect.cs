/*
 * Drives a pulsing camera effect. Start adds vortex, noise and (if absent) glow components to the
 * object named "Main Camera". Update advances a counter that cycles the glow colours through sine
 * waves and, every so often, randomizes the vortex. OnDestroy removes the components again. The
 * glow is only touched when this class added it.
 */
using System;
using UnityEngine;

public class SacredCactusEffect : ScreenEffect
{
	private void Update()
	{
		// The counter grows by 1/framesPerUpdate per frame. With the default of 10 it grows by
		// 0.1, so it passes 5 after about 51 frames.
		this.counter += 1f / this.framesPerUpdate;
		this.grainEffect.grainIntensityMin = 0.5f;
		this.grainEffect.grainIntensityMax = 0.5f;
		if (this.glowEffect != null)
		{
			// Each channel is 1 + wave/2, which keeps it between 0.5 and 1.5. At counter 0, red
			// and intensity are 1, green is 1.5 and blue is about 1.35, because blue's sine is
			// shifted by a quarter of pi.
			this.glowEffect.glowIntensity = (this.glowEffect.glowTint.r = (float)(1.0 + Math.Sin((double)this.counter) / 2.0));
			this.glowEffect.glowTint.g = (float)(1.0 + Math.Cos((double)this.counter) / 2.0);
			this.glowEffect.glowTint.b = (float)(1.0 + Math.Sin((double)this.counter + 0.7853981633974483) / 2.0);
		}
		if (this.counter > 5f)
		{
			// Random.Next excludes its upper bound. The counter therefore restarts at 1 to 4,
			// radius components fall between 0 and 4.99, and the angle falls between -15 and 14.
			this.counter = (float)this.random.Next(1, 5);
			this.vortexEffect.radius = new Vector2((float)this.random.Next(0, 500) / 100f, (float)this.random.Next(0, 500) / 100f);
			this.vortexEffect.angle = (float)this.random.Next(-15, 15);
		}
	}

	private void Start()
	{
		GameObject gameObject = GameObject.Find("Main Camera");
		this.vortexEffect = gameObject.AddComponent<VortexEffect>();
		this.vortexEffect.shader = Shader.Find("Hidden/Twist Effect");
		if (gameObject.GetComponent<GlowEffect>() == null)
		{
			this.glowEffect = gameObject.AddComponent<GlowEffect>();
			this.glowEffect.blurShader = Shader.Find("Hidden/BlurAndFlares");
			this.glowEffect.downsampleShader = Shader.Find("Hidden/Glow Downsample");
			this.glowEffect.compositeShader = Shader.Find("Hidden/GlowCompose");
		}
		this.grainEffect = gameObject.AddComponent<NoiseEffect>();
		this.grainEffect.shaderRGB = Shader.Find("Hidden/Noise Shader RGB");
		this.grainEffect.shaderYUV = Shader.Find("Hidden/Noise Shader YUV");
		this.grainEffect.grainTexture = (Resources.Load("DrugEffect") as Texture);
		this.grainEffect.scratchTexture = (Resources.Load("DrugEffect") as Texture);
	}

	private void UpdateStrength()
	{
		// Math.Round rounds halves to even, so a strength of 2.6 gives 3 and 2.5 gives 2.
		this.framesPerUpdate = (float)((int)Math.Round(this.strength));
	}

	private void OnDestroy()
	{
		// glowEffect is null when the camera already had a GlowEffect. That existing one is left
		// on the camera.
		if (this.glowEffect != null)
		{
			UnityEngine.Object.Destroy(this.glowEffect);
		}
		UnityEngine.Object.Destroy(this.grainEffect);
		UnityEngine.Object.Destroy(this.vortexEffect);
	}

	private NoiseEffect grainEffect;

	private GlowEffect glowEffect;

	private VortexEffect vortexEffect;

	private float counter;

	private System.Random random = new System.Random();

	private float framesPerUpdate = 10f;

	private float DrugUpdate = 20f;
}

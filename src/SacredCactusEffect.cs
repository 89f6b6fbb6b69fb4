using System;
using UnityEngine;

// Token: 0x02000114 RID: 276
public class SacredCactusEffect : ScreenEffect
{
	// Token: 0x06000758 RID: 1880 RVA: 0x000320A0 File Offset: 0x000302A0
	private void Update()
	{
		// The counter rises by 1/framesPerUpdate per frame; at the default 10 it passes 5 after
		// about 50 frames.
		this.counter += 1f / this.framesPerUpdate;
		this.grainEffect.grainIntensityMin = 0.5f;
		this.grainEffect.grainIntensityMax = 0.5f;
		if (this.glowEffect != null)
		{
			// Sin and Cos divided by 2 keep each channel between 0.5 and 1.5, and intensity
			// follows the red channel. At counter 0: r = 1, g = 1.5, b ≈ 1.35.
			this.glowEffect.glowIntensity = (this.glowEffect.glowTint.r = (float)(1.0 + Math.Sin((double)this.counter) / 2.0));
			this.glowEffect.glowTint.g = (float)(1.0 + Math.Cos((double)this.counter) / 2.0);
			this.glowEffect.glowTint.b = (float)(1.0 + Math.Sin((double)this.counter + 0.7853981633974483) / 2.0);
		}
		// After passing 5 the counter restarts at a random whole number from 1 to 4, since Next's
		// upper bound is exclusive, so the next reshuffle comes sooner or later.
		if (this.counter > 5f)
		{
			this.counter = (float)this.random.Next(1, 5);
			// Each radius axis falls between 0 and 4.99 in steps of 0.01, and the angle is a whole
			// number from -15 to 14.
			this.vortexEffect.radius = new Vector2((float)this.random.Next(0, 500) / 100f, (float)this.random.Next(0, 500) / 100f);
			this.vortexEffect.angle = (float)this.random.Next(-15, 15);
		}
	}

	// Token: 0x06000759 RID: 1881 RVA: 0x00032210 File Offset: 0x00030410
	private void Start()
	{
		// This needs an object named "Main Camera" in the scene; without one gameObject is null
		// and AddComponent throws.
		GameObject gameObject = GameObject.Find("Main Camera");
		this.vortexEffect = gameObject.AddComponent<VortexEffect>();
		this.vortexEffect.shader = Shader.Find("Hidden/Twist Effect");
		// A glow already on the camera is left alone and never driven or removed here, because
		// glowEffect stays null.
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

	// Token: 0x0600075A RID: 1882 RVA: 0x0003230C File Offset: 0x0003050C
	private void UpdateStrength()
	{
		// Strength is rounded to a whole frame count; a result of 0 makes the Update step
		// infinite.
		this.framesPerUpdate = (float)((int)Math.Round(this.strength));
	}

	// Token: 0x0600075B RID: 1883 RVA: 0x00032324 File Offset: 0x00030524
	private void OnDestroy()
	{
		// Only the glow this effect added is removed, while the noise and vortex are always its
		// own.
		if (this.glowEffect != null)
		{
			UnityEngine.Object.Destroy(this.glowEffect);
		}
		UnityEngine.Object.Destroy(this.grainEffect);
		UnityEngine.Object.Destroy(this.vortexEffect);
	}

	// Token: 0x04000760 RID: 1888
	private NoiseEffect grainEffect;

	// Token: 0x04000761 RID: 1889
	private GlowEffect glowEffect;

	// Token: 0x04000762 RID: 1890
	private VortexEffect vortexEffect;

	// Token: 0x04000763 RID: 1891
	private float counter;

	// Token: 0x04000764 RID: 1892
	private System.Random random = new System.Random();

	// Token: 0x04000765 RID: 1893
	private float framesPerUpdate = 10f;

	// Token: 0x04000766 RID: 1894
	private float DrugUpdate = 20f;
}

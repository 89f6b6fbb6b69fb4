using System;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

// Token: 0x02000116 RID: 278
public class ScreenOverlayEffect : MonoBehaviour
{
	// Token: 0x06000763 RID: 1891 RVA: 0x00032358 File Offset: 0x00030558
	private void Start()
	{
		// The start time is the reference for the fade: intensity goes from 1 down to 0 over
		// duration seconds.
		this.t = Time.time;
		this.overlayComp = GameObjectSingleton<ApplicationController>.Instance.GameCamera.gameObject.AddComponent<ScreenOverlay>();
		this.overlayComp.texture = this.overlayTexture;
		this.overlayComp.blendMode = ScreenOverlay.OverlayBlendMode.AlphaBlend;
		this.overlayComp.intensity = 1f;
		this.overlayComp.overlayShader = Shader.Find("Hidden/BlendModesOverlay_TextureAlpha");
		AutoDestroyParticle component = base.GetComponent<AutoDestroyParticle>();
		// A nonzero particle Lifetime replaces the default 1-second duration, so the fade ends as
		// the effect is auto-destroyed.
		if (component != null && component.Lifetime != 0f)
		{
			this.duration = component.Lifetime;
		}
	}

	// Token: 0x06000764 RID: 1892 RVA: 0x000323F8 File Offset: 0x000305F8
	private void Update()
	{
		// Nothing clamps this, so once duration has passed the intensity goes below 0. At half the
		// duration it is 0.5.
		this.currentAlpha = 1f - (Time.time - this.t) / this.duration;
		this.overlayComp.intensity = this.currentAlpha;
	}

	// Token: 0x06000765 RID: 1893 RVA: 0x0000A807 File Offset: 0x00008A07
	private void OnDestroy()
	{
		// The overlay lives on the shared game camera, so it has to be removed explicitly.
		UnityEngine.Object.Destroy(this.overlayComp);
	}

	// Token: 0x04000767 RID: 1895
	public Texture2D overlayTexture;

	// Token: 0x04000768 RID: 1896
	private float t;

	// Token: 0x04000769 RID: 1897
	internal float currentAlpha;

	// Token: 0x0400076A RID: 1898
	private float duration = 1f;

	// Token: 0x0400076B RID: 1899
	private ScreenOverlay overlayComp;
}

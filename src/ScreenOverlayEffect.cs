/*
 * Lays a texture over the game camera that fades out linearly. Start adds a ScreenOverlay to the
 * camera and sets its fade time. Update lowers its intensity, and OnDestroy removes it.
 */
using System;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class ScreenOverlayEffect : MonoBehaviour
{
	private void Start()
	{
		this.t = Time.time;
		this.overlayComp = GameObjectSingleton<ApplicationController>.Instance.GameCamera.gameObject.AddComponent<ScreenOverlay>();
		this.overlayComp.texture = this.overlayTexture;
		this.overlayComp.blendMode = ScreenOverlay.OverlayBlendMode.AlphaBlend;
		this.overlayComp.intensity = 1f;
		this.overlayComp.overlayShader = Shader.Find("Hidden/BlendModesOverlay_TextureAlpha");
		AutoDestroyParticle component = base.GetComponent<AutoDestroyParticle>();
		// The fade lasts as long as the AutoDestroyParticle lifetime when there is a nonzero one.
		// Otherwise it lasts one second.
		if (component != null && component.Lifetime != 0f)
		{
			this.duration = component.Lifetime;
		}
	}

	private void Update()
	{
		// With a duration of 2, one second after Start the alpha is 1 - 1/2 = 0.5.
		this.currentAlpha = 1f - (Time.time - this.t) / this.duration;
		this.overlayComp.intensity = this.currentAlpha;
	}

	private void OnDestroy()
	{
		UnityEngine.Object.Destroy(this.overlayComp);
	}

	public Texture2D overlayTexture;

	private float t;

	internal float currentAlpha;

	private float duration = 1f;

	private ScreenOverlay overlayComp;
}

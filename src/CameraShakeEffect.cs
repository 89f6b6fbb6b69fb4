/*
 * Shakes the game camera around its local position while the effect lives. InitEffect takes the
 * magnitude from the effect arguments and the duration from the AutoDestroyParticle on the same
 * object. Update then shrinks both each frame and puts the camera back where it stood at enable
 * time.
 */
using System;
using System.Globalization;
using UnityEngine;

public class CameraShakeEffect : MonoBehaviour
{
	private void Awake()
	{
		if (this.camTransform == null)
		{
			this.camTransform = GameObjectSingleton<ApplicationController>.Instance.GameCamera.transform;
		}
	}

	private void InitEffect(string _effectArgs)
	{
		string text = UnityUtil.ExtractEffectArg(_effectArgs, "Magnitude");
		if (text != null)
		{
			// A failed parse sets shakeAmount to 0, so the camera does not shake.
			float.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out this.shakeAmount);
		}
		AutoDestroyParticle component = base.GetComponent<AutoDestroyParticle>();
		this.shakeDuration = component.Lifetime;
	}

	private void OnEnable()
	{
		this.originalPos = this.camTransform.localPosition;
	}

	private void Update()
	{
		if (this.shakeDuration > 0f)
		{
			// The lerp factor is deltaTime, so the camera moves a small part of the way toward
			// each random target.
			this.camTransform.localPosition = Vector3.Lerp(this.camTransform.localPosition, this.originalPos + UnityEngine.Random.insideUnitSphere * this.shakeAmount, Time.deltaTime);
			this.shakeDuration -= Time.deltaTime * this.decreaseFactor;
			// Example: with amount 0.7 and factor 1, the offset reaches 0 after 0.7 seconds, so
			// later frames ease back toward the original position.
			this.shakeAmount -= Time.deltaTime * this.decreaseFactor;
			if (this.shakeAmount <= 0f)
			{
				this.shakeAmount = 0f;
			}
		}
		else
		{
			this.shakeDuration = 0f;
			this.camTransform.localPosition = this.originalPos;
		}
	}

	public Transform camTransform;

	public float shakeDuration;

	public float shakeAmount = 0.7f;

	public float decreaseFactor = 1f;

	private Vector3 originalPos;
}

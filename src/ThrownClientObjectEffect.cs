/*
 * Throws a client object as a projectile. Start reads effect args, spawns the chosen client object
 * as a child and tints it. Update spins it each frame, or keeps it parented to the target once
 * DestroyCounter has started. OnDestroy removes the spawned object, and also the target when
 * ThrowOnGround was given.
 */
using System;
using System.Globalization;
using UnityEngine;

public class ThrownClientObjectEffect : ProjectileEffect
{
	private void Start()
	{
		// Any arg read below is null when absent; float.Parse uses the invariant culture and throws
		// on bad text.
		base.DoStart();
		string throwOnGroundArg = UnityUtil.ExtractEffectArg(this.EffectArgs, "ThrowOnGround");
		string destroyDelayArg = UnityUtil.ExtractEffectArg(this.EffectArgs, "DestroyDelay");
		if (destroyDelayArg != null)
		{
			this.DestroyDelay = float.Parse(destroyDelayArg, CultureInfo.InvariantCulture);
		}
		string initialRotationArg = UnityUtil.ExtractEffectArg(this.EffectArgs, "InitialRotation");
		if (initialRotationArg != null)
		{
			this.initialRotationZ = float.Parse(initialRotationArg, CultureInfo.InvariantCulture);
		}
		// Only the presence of ThrowOnGround matters; its value is ignored. It switches the flight
		// curve to throwGround and marks the target for destruction in OnDestroy.
		if (throwOnGroundArg != null)
		{
			this.hittingGround = true;
			this.curveY = this.throwGround;
		}
		string rotationSpeedArg = UnityUtil.ExtractEffectArg(this.EffectArgs, "RotationSpeed");
		string clientIdArg = UnityUtil.ExtractEffectArg(this.EffectArgs, "ClientId");
		string hueArg = UnityUtil.ExtractEffectArg(this.EffectArgs, "Hue");
		string scaleArg = UnityUtil.ExtractEffectArg(this.EffectArgs, "Scale");
		if (scaleArg == null)
		{
			scaleArg = "1.0f";
		}
		if (rotationSpeedArg != null)
		{
			this.rotationSpeed = float.Parse(rotationSpeedArg, CultureInfo.InvariantCulture);
		}
		string assetBundle = UnityUtil.ExtractEffectArg(this.EffectArgs, "CustomAssetBundle");
		// ClientId must be present and numeric, because int.Parse throws otherwise. The object is
		// spawned one unit below the effect.
		GameObject thrownObj = UnityEngine.Object.Instantiate<GameObject>(ClientObjectManager.Instance.LoadClientObject(int.Parse(clientIdArg), assetBundle), base.gameObject.transform.position - new Vector3(0f, 1f, 0f), default(Quaternion));
		thrownObj.transform.parent = base.gameObject.transform;
		// The initial rotation is added to the local Y angle, turning the object 90 degrees by
		// default.
		thrownObj.transform.localEulerAngles = new Vector3(thrownObj.transform.localEulerAngles.x, thrownObj.transform.localEulerAngles.y + this.initialRotationZ, thrownObj.transform.localEulerAngles.z);
		this.projectile = thrownObj;
		// The template's DynamicObject has had no Initialize to link its ClientObject, which the hue's
		// shader refresh reads. Hue is parsed as plain hex digits; a "0x" prefix is not accepted.
		thrownObj.GetComponent<DynamicObject>().ClientObjComp = thrownObj.GetComponent<ClientObject>();
		// For example, "FF8000" parses to 0xFF8000 before being converted to a colour.
		thrownObj.GetComponent<DynamicObject>().Color = UnityUtil.ConvertToColor(uint.Parse(hueArg, NumberStyles.AllowHexSpecifier));
	}

	private void Update()
	{
		base.DoUpdate();
		// While DestroyCounter is positive and a target exists, the projectile is kept under the
		// target and stops spinning.
		if (this.DestroyCounter > 0f && this.TargetObject != null)
		{
			this.projectile.transform.parent = this.TargetObject.transform;
			return;
		}
		// The spin is rotationSpeed degrees per second about local Y. For example, 180 turns it
		// half a circle each second.
		this.projectile.transform.localEulerAngles = new Vector3(this.projectile.transform.localEulerAngles.x, this.projectile.transform.localEulerAngles.y + this.rotationSpeed * Time.deltaTime, this.projectile.transform.localEulerAngles.z);
	}

	private void OnDestroy()
	{
		base.DoOnDestroy();
		if (this.hittingGround)
		{
			UnityEngine.Object.Destroy(this.TargetObject);
		}
		// The projectile may have been moved under the target, so it is destroyed explicitly
		// rather than with this object.
		UnityEngine.Object.Destroy(this.projectile);
	}

	public float initialRotationZ = 90f;

	private float rotationSpeed;

	private GameObject projectile;

	private bool hittingGround;

	public AnimationCurve throwGround;
}

/*
 * Parses a BeamLength effect argument with the invariant culture and passes it to SetBeamLength,
 * which subclasses override; if parsing fails, the object is destroyed instead.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;

public abstract class BeamEffect : MonoBehaviour
{
	private void InitEffect(string _effectArgs)
	{
		float beamLength = -1f;
		if (float.TryParse(UnityUtil.ExtractEffectArg(_effectArgs, "BeamLength"), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out beamLength))
		{
			this.SetBeamLength(beamLength);
		}
		else
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	public virtual void SetBeamLength(float _beamLength)
	{
	}

	[SerializeField]
	private UnityEvent OnBeamInit;
}

/*
 * Stretches a wisp beam to a given length. It spaces the line points evenly along local Z, puts
 * the end marker at the far end, and centres the lightning particles so their shape spans the
 * whole beam.
 */
using UnityEngine;

public class WispBeamEffect : BeamEffect
{
	public override void SetBeamLength(float _beamLength)
	{
		base.SetBeamLength(_beamLength);
		// This needs at least two positions. For example, length 10 with 5 points gives a spacing
		// of 2.5, so the points sit at 0, 2.5, 5, 7.5 and 10.
		float num = _beamLength / (float)(this.beamRenderer.positionCount - 1);
		for (int i = 0; i < this.beamRenderer.positionCount; i++)
		{
			Vector3 position = new Vector3(0f, 0f, (float)i * num);
			this.beamRenderer.SetPosition(i, position);
		}
		this.beamEnd.localPosition = new Vector3(0f, 0f, _beamLength);
		this.lightningEffect.transform.localPosition = new Vector3(0f, 0f, _beamLength / 2f);
		ParticleSystem.ShapeModule shape = this.lightningEffect.shape;
		// The shape module is a handle to the particle system, so setting radius on the copy still
		// takes effect. Half the length reaches both ends from the midpoint.
		shape.radius = _beamLength / 2f;
	}

	[SerializeField]
	private LineRenderer beamRenderer;

	[SerializeField]
	private Transform beamEnd;

	[SerializeField]
	private ParticleSystem lightningEffect;
}

/*
 * Makes a light flicker and, optionally, wander around its start position. The intensity, range
 * and local position captured in Start are the base that every Update varies from.
 */
using System;
using UnityEngine;

public class UnstableLight : MonoBehaviour
{
	private void Start()
	{
		this.lt = base.GetComponent<Light>();
		this.startIntensity = this.lt.intensity;
		this.startRange = this.lt.range;
		this.startPos = base.transform.localPosition;
		this.currentRadialPosA = UnityEngine.Random.Range(0f, UnstableLight.FullCircle);
	}

	private void Update()
	{
		if (this.instability <= 0f)
		{
			return;
		}
		float intensityJitter = UnityEngine.Random.Range(-this.instability, this.instability);
		// Each value deviates by up to instability as a fraction of its start. For example,
		// instability 0.2 with a start intensity of 2 gives 1.6 to 2.4.
		this.lt.intensity = this.startIntensity + intensityJitter * this.startIntensity;
		float rangeJitter = UnityEngine.Random.Range(-this.instability, this.instability);
		this.lt.range = this.startRange + rangeJitter * this.startRange;
		if (this.circlingRange <= 0f)
		{
			return;
		}
		// The angle advances a random step of at most instability*128 radians, capped at 1, and is
		// then wrapped back below a full circle.
		this.currentRadialPosA += UnityEngine.Random.Range(0f, Mathf.Min(this.instability * 128f, 1f));
		while (this.currentRadialPosA >= UnstableLight.FullCircle)
		{
			this.currentRadialPosA -= UnstableLight.FullCircle;
		}
		// The horizontal part lies on a unit circle in XZ. The vertical part is already multiplied
		// by circlingRange and is multiplied again below. With circlingRange 0.5, the offset
		// reaches 0.5 sideways and 1.25 up or down.
		Vector3 offset = new Vector3(-Mathf.Cos(this.currentRadialPosA), UnityEngine.Random.Range(-5f, 5f) * this.circlingRange, Mathf.Sin(this.currentRadialPosA));
		base.transform.localPosition = this.startPos + offset * this.circlingRange * UnityEngine.Random.Range(0f, 1f);
	}

	private const float FullCircle = Mathf.PI * 2f;

	public float instability;

	public float circlingRange;

	private Light lt;

	private float startIntensity;

	private float startRange;

	private Vector3 startPos;

	private float currentRadialPosA;
}

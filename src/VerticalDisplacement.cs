/*
 * Keeps this object at a fixed height above its parent, with an optional sine bob; it needs a
 * parent.
 */
using UnityEngine;

public class VerticalDisplacement : MonoBehaviour
{
	private void LateUpdate()
	{
		if (this.waveAmplitude != 0f && this.waveFrequency != 0f)
		{
			// The bob only runs when both amplitude and frequency are nonzero. A frequency of 0.5
			// completes one cycle every two seconds.
			base.transform.position = base.transform.parent.position + new Vector3(0f, this.displacement + this.waveAmplitude * Mathf.Sin(this.waveFrequency * 3.1415927f * 2f * Time.time), 0f);
			return;
		}
		base.transform.position = base.transform.parent.position + new Vector3(0f, this.displacement, 0f);
	}

	public float displacement = 1f;

	public float waveAmplitude;

	public float waveFrequency;
}

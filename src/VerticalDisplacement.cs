using UnityEngine;

// Token: 0x0200011A RID: 282
public class VerticalDisplacement : MonoBehaviour
{
	// Token: 0x06000770 RID: 1904 RVA: 0x0003286C File Offset: 0x00030A6C
	private void LateUpdate()
	{
		// If either wave value is zero the object sits at a fixed offset; this needs a parent.
		if (this.waveAmplitude != 0f && this.waveFrequency != 0f)
		{
			// Frequency is in cycles per second: at 0.5 one full bob takes 2 seconds.
			base.transform.position = base.transform.parent.position + new Vector3(0f, this.displacement + this.waveAmplitude * Mathf.Sin(this.waveFrequency * 3.1415927f * 2f * Time.time), 0f);
			return;
		}
		base.transform.position = base.transform.parent.position + new Vector3(0f, this.displacement, 0f);
	}

	// Token: 0x04000777 RID: 1911
	public float displacement = 1f;

	// Token: 0x04000778 RID: 1912
	public float waveAmplitude;

	// Token: 0x04000779 RID: 1913
	public float waveFrequency;
}

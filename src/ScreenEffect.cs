using UnityEngine;

// Token: 0x02000115 RID: 277
public class ScreenEffect : MonoBehaviour
{
	/// <summary>
	/// Effect strength, read by subclasses such as SacredCactusEffect to set their pace.
	/// </summary>
	public double strength;

	// Token: 0x06000761 RID: 1889 RVA: 0x00002050 File Offset: 0x00000250
	public void UpdateStrength()
	{
	}
}

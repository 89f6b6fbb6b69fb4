using UnityEngine;

// Token: 0x02000395 RID: 917
public class WispShieldEffect : MonoBehaviour
{
	// Token: 0x0600138E RID: 5006 RVA: 0x00062E44 File Offset: 0x00061044
	private void Start()
	{
		// This needs a DynamicObject above it, or it throws.
		this.lookTarget = base.transform.GetComponentInParent<DynamicObject>().transform;
	}

	// Token: 0x0600138F RID: 5007 RVA: 0x00062E5C File Offset: 0x0006105C
	private void Update()
	{
		if (this.lookTarget != null)
		{
			// Faces away from the target on the horizontal plane only; directly above the target
			// the direction is zero.
			base.transform.rotation = Quaternion.LookRotation(Vector3.ProjectOnPlane(base.transform.position - this.lookTarget.position, Vector3.up), Vector3.up);
		}
	}

	// Token: 0x040010E2 RID: 4322
	private Transform lookTarget;
}

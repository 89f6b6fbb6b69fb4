using UnityEngine;

// Token: 0x02000112 RID: 274
public class ReaperRayParent : MonoBehaviour
{
	// Token: 0x17000180 RID: 384
	// (get) Token: 0x06000751 RID: 1873 RVA: 0x00031F54 File Offset: 0x00030154
	public Transform target
	{
		get
		{
			// With no shield instance alive there is nothing to aim at, and LateUpdate reads null
			// as a signal to hide the rays.
			if (ReaperForceShieldParent.Instance == null)
			{
				return null;
			}
			return ReaperForceShieldParent.Instance.transform;
		}
	}

	// Token: 0x06000752 RID: 1874 RVA: 0x00002050 File Offset: 0x00000250
	private void Start()
	{
	}

	// Token: 0x06000753 RID: 1875 RVA: 0x00031F74 File Offset: 0x00030174
	private void LateUpdate()
	{
		// Children are toggled every frame, so they reappear as soon as a shield instance exists
		// again.
		if (this.target == null)
		{
			foreach (object obj in base.transform)
			{
				((Transform)obj).gameObject.SetActive(false);
			}
			return;
		}
		foreach (object obj2 in base.transform)
		{
			((Transform)obj2).gameObject.SetActive(true);
		}
		// Aim runs in LateUpdate so it uses positions already moved this frame; a zero-length
		// vector here gives LookRotation nothing to face.
		Vector3 forward = this.target.position - base.transform.position;
		base.transform.rotation = Quaternion.LookRotation(forward);
	}
}

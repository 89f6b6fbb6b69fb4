/*
 * Points this object at the reaper force shield instance while one exists and hides its children
 * while none does.
 */
using UnityEngine;

public class ReaperRayParent : MonoBehaviour
{
	public Transform target
	{
		get
		{
			if (ReaperForceShieldParent.Instance == null)
			{
				return null;
			}
			return ReaperForceShieldParent.Instance.transform;
		}
	}

	private void Start()
	{
	}

	private void LateUpdate()
	{
		// Children are switched off and on every frame, so they follow the shield appearing or
		// disappearing. The rotation is only aimed while a target exists.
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
		Vector3 forward = this.target.position - base.transform.position;
		base.transform.rotation = Quaternion.LookRotation(forward);
	}
}

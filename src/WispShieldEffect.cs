/*
 * Turns this object horizontally to face away from its nearest DynamicObject ancestor.
 */
using UnityEngine;

public class WispShieldEffect : MonoBehaviour
{
	private void Start()
	{
		this.lookTarget = base.transform.GetComponentInParent<DynamicObject>().transform;
	}

	private void Update()
	{
		if (this.lookTarget != null)
		{
			// The direction points from the target to this object and is flattened onto the ground
			// plane, so the object never tilts up or down.
			base.transform.rotation = Quaternion.LookRotation(Vector3.ProjectOnPlane(base.transform.position - this.lookTarget.position, Vector3.up), Vector3.up);
		}
	}

	private Transform lookTarget;
}

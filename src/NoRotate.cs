/*
 * Records the world rotation at Awake and reapplies it every LateUpdate, so the object keeps that
 * orientation after its parent turns during Update.
 */
using UnityEngine;

public class NoRotate : MonoBehaviour 
{
	private Quaternion rotation;

	//==============================================================================================================================
	//	MONOBEHAVIOR METHODS
	//==============================================================================================================================

	void Awake()
	{
		rotation = transform.rotation;
	}

	void LateUpdate() 
	{
		transform.rotation = rotation;
	}
}

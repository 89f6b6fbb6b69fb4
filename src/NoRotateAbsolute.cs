/*
 * Resets the world rotation to identity every LateUpdate, after Update-phase changes, so the
 * object stays world-aligned whatever its parent does.
 */
using UnityEngine;

public class NoRotateAbsolute : MonoBehaviour 
{
	private Quaternion rotation;

	//==============================================================================================================================
	//	MONOBEHAVIOR METHODS
	//==============================================================================================================================

	void Awake()
	{
	}

	void LateUpdate() 
	{
        transform.rotation = Quaternion.identity;
    }
}

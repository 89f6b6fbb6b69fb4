/*
 * When this object is destroyed, unparents targetObject so that it outlives it; with a nonzero
 * destroyDelay it also sends OnDestroyDetach to the target and schedules the target's destruction
 * through DestroyDelay.
 */
using UnityEngine;

public class DetachChildOnDestroy : MonoBehaviour 
{
	public GameObject targetObject;
	public float destroyDelay;

	//==============================================================================================================================

	private void OnDestroy()
	{
	    if (targetObject != null)
	    {
			targetObject.transform.parent = null;
			if (destroyDelay != 0)
			{
				targetObject.SendMessage("OnDestroyDetach", SendMessageOptions.DontRequireReceiver);
				targetObject.AddComponent<DestroyDelay>().DestroyDelaySecs = destroyDelay;
			}
		}
	}
}

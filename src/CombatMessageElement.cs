/*
 * Returns the message object to the object pool when its tween calls back on completion.
 */
using UnityEngine;

public class CombatMessageElement : MonoBehaviour
{
	private void CombatStatusComplete(UITweener tween)
	{
		ObjectPoolController.Destroy(base.gameObject);
	}
}

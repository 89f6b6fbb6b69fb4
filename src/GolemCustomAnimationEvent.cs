/*
 * Receives an animation event and forwards AnimComplete to the GolemCustomAnimations two parents
 * up.
 */
using UnityEngine;

public class GolemCustomAnimationEvent : MonoBehaviour
{
	void AnimComplete()
	{
		transform.parent.parent.GetComponent<GolemCustomAnimations>().AnimComplete();
	}
}

/*
 * Swaps a golem between LivingTrans and DeadTrans, whose Animator plays the spawn and death
 * sequences. Both spawn and die show DeadTrans. AnimComplete switches back to the living model
 * only after a spawn, so after a death DeadTrans stays shown.
 */
using UnityEngine;

public class GolemCustomAnimations : MonoBehaviour {
	
	public Transform LivingTrans;
	public Transform DeadTrans;
	
	private string lastAnim = "";
	private Animator animComp;
	
	void PlayCustomAnimation(string _animName)
	{
		if (_animName == "spawn" || _animName == "Spawn")
		{
			// The Animator is looked up from DeadTrans on first use and then cached.
			if (animComp == null)
			{
				animComp = DeadTrans.GetComponent<Animator>();
			}
			
			
			LivingTrans.gameObject.SetActive(false);
			DeadTrans.gameObject.SetActive(true);
			
			animComp.Play("gatherIntoGolem");
			
			lastAnim = "spawn";
		}
		else
		if (_animName == "die" || _animName == "Die")
		{
			if (animComp == null)
			{
				animComp = DeadTrans.GetComponent<Animator>();
			}
			
			
			LivingTrans.gameObject.SetActive(false);
			DeadTrans.gameObject.SetActive(true);
			
			animComp.Play("fallIntoPieces");
			
			lastAnim = "die";
		}
	}
	
	public void AnimComplete()
	{
		if (lastAnim == "spawn")
		{
			LivingTrans.gameObject.SetActive(true);
			DeadTrans.gameObject.SetActive(false);
		}
	}
}

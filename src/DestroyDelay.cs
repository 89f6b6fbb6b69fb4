/*
 * Destroys TargetObject, or this object when none is set, DestroyDelaySecs seconds after Start,
 * through a coroutine that stops if this object is deactivated or destroyed first.
 */
using UnityEngine;
using System.Collections;

public class DestroyDelay : MonoBehaviour
{
	public GameObject TargetObject;
	public float DestroyDelaySecs;

	// Use this for initialization
	private void Start() 
	{
	    if(TargetObject == null)
	    {
	        TargetObject = gameObject;
	    }
		StartCoroutine(StartDelay());
	}
	
	private IEnumerator StartDelay() 
	{
		yield return new WaitForSeconds(DestroyDelaySecs);
		Destroy( TargetObject ); 
	}
}

/*
 * Activates TargetObject DelaySecs seconds after Start, through a coroutine on this component.
 */
using UnityEngine;
using System.Collections;

public class EnableDelay : MonoBehaviour
{
	public GameObject TargetObject;
	public float DelaySecs;

	// Use this for initialization
	private void Start() 
	{
		StartCoroutine(StartDelay());
	}
	
	private IEnumerator StartDelay() 
	{
		yield return new WaitForSeconds(DelaySecs);
		TargetObject.SetActive(true);
	}
}

/*
 * Raises this object ten units along its local up axis once, on Start.
 */
using UnityEngine;

public class MoveOverDestination : MonoBehaviour
{
	private float amount = 10f;

	void Start ()
	{
		gameObject.transform.Translate(0, amount, 0);
	}

	void Update()
	{	
	}

}

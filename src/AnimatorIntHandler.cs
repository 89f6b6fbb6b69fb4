/*
 * Drives the Animator integer "FillPercent" from animationIntStates, chosen by state number.
 */
using UnityEngine;

public class AnimatorIntHandler : MonoBehaviour, IStateHandler {

	[SerializeField]
	private int[] animationIntStates;

	private Animator animator;

	void Start ()
	{
		this.animator = this.GetComponent<Animator>();
	}
	
	public void UpdateVisualState(int i)
	{
		if(animator == null)
		{
			return;
		}

		// States 0 and 1 both read element 0; state 3 reads element 2.
		int index = Mathf.Max(i-1, 0);

		animator.SetInteger("FillPercent", animationIntStates[index]);
	}
}

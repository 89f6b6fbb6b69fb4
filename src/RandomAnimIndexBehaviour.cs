using UnityEngine;

public class RandomAnimIndexBehaviour : StateMachineBehaviour
{
    public int numAnims;

    // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The integer overload excludes its upper bound. A numAnims of 3 gives 0, 1 or 2. A
        // numAnims of 0 always gives 0.
        animator.SetInteger("AnimIndex", Random.Range(0, numAnims));
	}
}

/*
 * Plays an Activate or Deactivate animation on this object's Animator when a numeric visual state
 * arrives through IStateHandler.
 */
using UnityEngine;
using Shards;
using SymetiaFramework.Event;
using SymetiaFramework.Utility;

public class MonolithGrooveStateHandler : MonoBehaviour, IStateHandler
{
    private MeshRenderer[]  meshRenderers;
    private Animator        animator;

    void Start()
	{
        animator        = GetComponent<Animator>();
        meshRenderers   = GetComponentsInChildren<MeshRenderer>();
    }

    public void UpdateVisualState(int i) 
    {
        // Returns quietly when Start has not run yet or no Animator is present; any state other
        // than 1 or 2 is also ignored.
        if(animator == null) {
            return;
        }
        switch(i) {
            case 1:
                animator.Play("Deactivate");
                break;
            case 2:
                animator.Play("Activate");
                break;
        }
    }
}

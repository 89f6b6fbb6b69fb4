/*
 * After each enable, polls every frame until a child Animator and a DynamicObject on this object
 * are found, for at most 51 attempts. It then plays the state named by the DynamicObject's
 * "AnimationState" property. On disable it copies that property into savedAnimationState, or an
 * empty string when the property is null.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SaveAnimationState : MonoBehaviour
{
	public string savedAnimationState = "";
	DynamicObject dynObj;
	Animator animator;

	string log = "";
	string tryLog = "";
	int tryCount = 0;
	private void OnEnable()
    {
		// The log and the attempt counter are reset on every enable, so each enable gets a fresh
		// set of attempts.
		log = "";
		log += "OnEnable()\n";
		tryCount = 0;
	}
    private void OnDisable()
    {
		if (dynObj)
        {
			object savedState = dynObj.GetObjectProperty("AnimationState");
			if (savedState != null)
				savedAnimationState = (string)savedState;
			else
				savedAnimationState = "";
		}
	}

    void SetAnimatorIfValid()
    {
		if (IsValid())
		{
			object animState = dynObj.GetObjectProperty("AnimationState");

			// A null property concatenates as empty text here.
			log += "StateProp -> " + (string)animState + "\n";

			savedAnimationState = (animState != null) ? (string)animState : "";

			animator.Play(savedAnimationState);
			log += "State Played " + savedAnimationState + "\n";

			tryLog = "after " + tryCount + " tries";

			// Set to 51, which becomes 52 after the increment below, so Update stops calling this
			// method once the state has played.
			tryCount = 51;
		}
		
		tryCount++;
	}
	bool IsValid()
    {
		if (!animator)
        {
			animator = GetComponentInChildren<Animator>();
			log += "Animator GET" + "\n";
		}

		// The DynamicObject is looked up on this object only, while the Animator is searched for
		// in children too.
		if (TryGetComponent(out dynObj))
        {
			log += "DynamicObj GET" + "\n";
		}

		log += "Is Valid? " + (animator && dynObj).ToString() + "\n";
		return (animator && dynObj);
    }

    private void Start()
    {
        
    }

    private void Update()
    {
		// Counts 0 through 50 give 51 attempts; after that Update does nothing until the next
		// enable.
		if (tryCount > 50)
			return;
		else
			SetAnimatorIfValid();
    }

}

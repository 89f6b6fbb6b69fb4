/*
 * Handles a property-change call whose "Animation" property names a state or clip to play. The
 * first Animator in this object or its children is preferred. Without one, the legacy Animation
 * component plays the clip of that name from the start.
 */
using UnityEngine;

public class PlayAnimationFromObjectProperty : MonoBehaviour
{

    //object[0] = property name
    //object[1] = property value
    private void NotifyObjectPropertyChanged(object[] args)
    {
        // Both arguments are cast directly, so a non-string value throws here.
        string property = (string)args[0];
        string value = (string)args[1];

        if (property == "Animation")
        {
            Animator animatorComp = gameObject.GetComponentInChildren<Animator>();
            if (animatorComp)
            {
                animatorComp.Play(value);
            }
            else
            {
                Animation animationComp = gameObject.GetComponentInChildren<Animation>();
                if (animationComp)
                {
                    // Rewinding to 0 makes the clip restart from its beginning even if it is
                    // already playing.
                    animationComp[value].time = 0;
                    animationComp.Play(value);
                    Debug.Log("Play animation " + value);
                }
            }
        }
    }
}

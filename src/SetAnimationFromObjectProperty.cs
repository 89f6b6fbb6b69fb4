/*
 * On an "AnimationParameter" change, rewinds the legacy Animation clip named by the value to time
 * 0 and plays it. This requires an Animation component on this object or its children.
 */
using UnityEngine;

public class SetAnimationFromObjectProperty : MonoBehaviour
{

    //object[0] = property name
    //object[1] = property value
    private void NotifyObjectPropertyChanged(object[] args)
    {
        string property = (string)args[0];
        string value = (string)args[1];

        if (property == "AnimationParameter")
        {
            Animation animationComp = gameObject.GetComponentInChildren<Animation>();
            animationComp[value].time = 0;
            animationComp.Play(value);
        }
    }
}

/*
 * Scrubs the first Animator in the children to a point set by the incoming frame value.
 */
using UnityEngine;

public class SetSpinFromObjectProperty : MonoBehaviour
{
    void NotifyObjectPropertyChanged(object[] args)
    {
        if ((string)args[0] == "AnimationParamater")
        {
            double newAnimationFrame = (double)args[1];
            // The normalized time is the frame divided by 360; for example, frame 180 gives 0.5.
            gameObject.GetComponentInChildren<Animator>().Play(0, -1, (float)(newAnimationFrame/60.0)/6.0f);
        }
    }
}

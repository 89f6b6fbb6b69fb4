/*
 * When told the animation property changed, restarts the "SwingPendulum" state at its beginning.
 */
using UnityEngine;

public class PendulumReplayScript : MonoBehaviour
{
    void NotifyObjectPropertyChanged(object[] args)
    {
        if ((string)args[0] == "AnimationParamater")
        {
            double newAnimationFrame = (double)args[1];
            gameObject.GetComponentInChildren<Animator>().Play("SwingPendulum", -1, 0);
        }
    }
}

/*
 * Plays the Activate or Reset clip on the switch's legacy Animation when an IsActivated change
 * arrives. The value is cast to bool before the name is checked.
 */
using UnityEngine;

public class ToggleSwitchObject : MonoBehaviour
{
    public Animation SwitchAnimator;

    void NotifyObjectPropertyChanged(System.Object[] args) 
    {
        bool toFalse        = true;

        string propName     = (string)args[0];
        bool propValue      = (bool)args[1];

        if(propName == "IsActivated") 
        {
            if(propValue) 
            {
                if(propValue == toFalse) 
                {
                    SwitchAnimator.Play("Activate");
                }
            }
            else 
            {
                SwitchAnimator.Play("Reset");
            }
        }
    }

}

/*
 * Mirrors the IsActivated property on child effects, reading it at Start and on each change.
 * Activation plays the "Rays" particle system and the gate's symbol animation. Deactivation stops
 * and clears the particles but leaves the gate animator alone.
 */
using UnityEngine;

public class MageTowerObjectProperty : MonoBehaviour

{
    private bool isActive;

    private GameObject rays;

    private Animator gateAnim;

    private void Start()
    {
        // Both named children must exist, or Find returns null and these lines throw.
        rays = transform.Find("Rays").gameObject;
        gateAnim = transform.Find("TeleportationGate").GetComponent<Animator>();
        DynamicObject dynamicObject = GetComponent<DynamicObject>();
        if (dynamicObject)
        {
            Toggle(dynamicObject.GetObjectProperty<bool>("IsActivated"));
        }
    }

    private void NotifyObjectPropertyChanged(object[] args)
    {
        string text = (string)args[0];
        bool flag = (bool)args[1];
        if (text == "IsActivated")
        {
            Toggle(flag);
        }
    }

    private void Toggle(bool _isActive)
    {
        // isActive starts false, so an initial false value does nothing, and repeated values never
        // restart effects.
        if (_isActive != isActive)
        {
            isActive = _isActive;
            if (isActive)
            {
                rays.GetComponent<ParticleSystem>().Play();
                gateAnim.Play("TeleportationGateSymbols");
            }
            else
            {
                rays.GetComponent<ParticleSystem>().Stop();
                rays.GetComponent<ParticleSystem>().Clear();
            }
        }
    }
}

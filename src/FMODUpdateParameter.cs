/*
 * Sets a global FMOD Studio parameter to 1 on Start and back to 0 on destroy. Both calls are
 * skipped when parameterName is null or empty.
 */
using UnityEngine;

using System;

public class FMODUpdateParameter : MonoBehaviour
{
    public string parameterName;

    public void Start()
    {
        if(!String.IsNullOrEmpty(parameterName))
            FMODUnity.RuntimeManager.StudioSystem.setParameterByName(parameterName, 1.0f);
    }

    public void OnDestroy()
    {
        if (!String.IsNullOrEmpty(parameterName))
            FMODUnity.RuntimeManager.StudioSystem.setParameterByName(parameterName, 0.0f);
    }
}

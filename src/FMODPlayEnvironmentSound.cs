/*
 * Plays one looping FMOD event at this object, chosen by FMODPath. Awake looks up the event and,
 * if it exists, creates an instance, attaches it to this transform and any Rigidbody, and starts
 * it. The Disable/Stop methods stop it with fade-out, detach it and release it, and the
 * Enable/Play methods build and start a fresh instance. foundEvent is set only in Awake, so if the
 * event was missing then, every later call does nothing.
 */
using UnityEngine;

public class FMODPlayEnvironmentSound : MonoBehaviour
{
    public string FMODPath;

    /// <summary>
    /// Holds the current instance handle; Enable and Play overwrite it with a new instance each
    /// time they run.
    /// </summary>
    private FMOD.Studio.EventInstance EventInstance;
    
    private bool foundEvent = false;

    public void Awake()
    {
        FMOD.Studio.EventDescription eventDescription;
        // An empty path skips the lookup, leaving foundEvent false.
        if (FMODPath != "")
        {
            if(FMODUnity.RuntimeManager.StudioSystem.getEvent(FMODPath, out eventDescription) == FMOD.RESULT.OK)
            {
                foundEvent = true;
                EventInstance = FMODUnity.RuntimeManager.CreateInstance(FMODPath);
                FMODUnity.RuntimeManager.AttachInstanceToGameObject(EventInstance, gameObject.transform, gameObject.GetComponent<Rigidbody>());
                EventInstance.start();
            }
        }


    }

    /// <summary>
    /// Stops, detaches and releases the current instance; this body is the same as StopSound.
    /// </summary>
    public void DisableEnvironmentSound()
    {
        if (foundEvent)
        {
            EventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            FMODUnity.RuntimeManager.DetachInstanceFromGameObject(EventInstance);
            EventInstance.release();
        }
    }

    /// <summary>
    /// Creates a new instance rather than restarting the old one; this body is the same as
    /// PlaySound.
    /// </summary>
    public void EnableEnvironmentSound()
    {
        if (foundEvent)
        {
            EventInstance = FMODUnity.RuntimeManager.CreateInstance(FMODPath);
            FMODUnity.RuntimeManager.AttachInstanceToGameObject(EventInstance, gameObject.transform, gameObject.GetComponent<Rigidbody>());
            EventInstance.start();
        }
    }

    public void OnDestroy()
    {
        // The isValid check means OnDestroy only stops and releases a handle that FMOD still
        // reports as usable.
        if (foundEvent && EventInstance.isValid())
        {
            EventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            FMODUnity.RuntimeManager.DetachInstanceFromGameObject(EventInstance);
            EventInstance.release();
        }
    }

    public void StopSound()
    {
        if (foundEvent)
        {
            EventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            FMODUnity.RuntimeManager.DetachInstanceFromGameObject(EventInstance);
            EventInstance.release();
        }
    }

    public void PlaySound()
    {
        if (foundEvent)
        {
            EventInstance = FMODUnity.RuntimeManager.CreateInstance(FMODPath);
            FMODUnity.RuntimeManager.AttachInstanceToGameObject(EventInstance, gameObject.transform, gameObject.GetComponent<Rigidbody>());
            EventInstance.start();
        }
    }
}

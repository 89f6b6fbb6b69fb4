/*
 * Starts or stops a sound as a boolean object property changes. On activation it plays an FMOD
 * Studio event attached to this transform when the name resolves to one; otherwise it asks the
 * DynamicObject to play the sound. On deactivation it stops the stored FMOD instance or, when
 * there is none, removes matching AudioObject components. OnDestroy also stops the instance.
 */
using UnityEngine;
using Shards;
using SymetiaFramework.Utility;
using FMOD;
using FMOD.Studio;
using FMODUnity;

public class ToggleSoundObjectProperty : MonoBehaviour
{

    public string   propertyName;
    public string   soundName;
    private EventInstance   eventInstance;
    private DynamicObject parent;


    void Start()
    {
        parent = GetComponent<DynamicObject>();
        if(parent)
        {
            bool isActive   = parent.GetObjectProperty<bool>(propertyName);
            Toggle(isActive);
        }
    }

    void NotifyObjectPropertyChanged(System.Object[] args)
    {
        string key          = (string)args[0];

        if(key == propertyName)
        {
            Toggle((bool)args[1]);
        }
    }

    void Toggle(bool isActive)
    {
        EventDescription isGlobal;
        if(isActive) {
            // A getEvent result of OK means FMOD knows an event by this name. The Rigidbody, if
            // one is present, is passed along with the transform for the attachment.
            if(FMODUnity.RuntimeManager.StudioSystem.getEvent(soundName,out isGlobal) == FMOD.RESULT.OK) {
                eventInstance = FMODUnity.RuntimeManager.CreateInstance(soundName);
                FMODUnity.RuntimeManager.AttachInstanceToGameObject(eventInstance, gameObject.transform, gameObject.GetComponent<Rigidbody>());
                eventInstance.start();
            } else {
                parent.PlaySoundAtLoc(soundName, 0f, "", false, null);
            }
        } else {
            // A default EventInstance handle is invalid, so this branch runs only after an FMOD
            // event was started. The stop allows a fade-out before the instance is released.
            if(eventInstance.isValid()) {
                eventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                FMODUnity.RuntimeManager.DetachInstanceFromGameObject(eventInstance);
                eventInstance.release();
            } else {
                AudioObject[] subObjects = transform.GetComponentsInChildren<AudioObject>();
                foreach(AudioObject aObj in subObjects) {
                    if(aObj.audioItem.Name == soundName) {
                        // Only the AudioObject component is destroyed, not its GameObject, and
                        // every AudioObject whose audioItem name matches is removed.
                        Destroy(aObj);
                    }
                }
            }
        }
    }

    void OnDestroy() {
        if(eventInstance.isValid()) {
            eventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            FMODUnity.RuntimeManager.DetachInstanceFromGameObject(eventInstance);
            eventInstance.release();
        }
    }
}

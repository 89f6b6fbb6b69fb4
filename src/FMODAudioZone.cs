using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

// An area of the map with its own music or ambience. PlayerAudioController starts it when the
// player walks in and stops it when they leave. The area is the zone's BoxCollider, or a circle
// of Radius around it when there is none.
public class FMODAudioZone : MonoBehaviour
{
    private static readonly List<FMODAudioZone> mapFMODAudioZones = new List<FMODAudioZone>();

    public string FMODEventPath = "";
    public float Radius = 10f;

    private EventInstance musicInstance;
    private bool musicPlaying;

    public static IEnumerable<FMODAudioZone> MapFMODAudioZones
    {
        get { return mapFMODAudioZones; }
    }

    public bool ActivationStatus
    {
        get { return isActiveAndEnabled; }
    }

    public bool MusicPlaying
    {
        get { return musicPlaying; }
    }

    private void Awake()
    {
        if (!mapFMODAudioZones.Contains(this))
        {
            mapFMODAudioZones.Add(this);
        }
    }

    // Also called by the object manager when the zone's object is hidden before its destroy.
    public void OnDestroy()
    {
        StopPlaying();
        mapFMODAudioZones.Remove(this);
    }

    public bool IsInside(Transform _target)
    {
        if (_target == null)
        {
            return false;
        }

        BoxCollider box = GetComponent<BoxCollider>();
        if (box != null)
        {
            Vector3 local = transform.InverseTransformPoint(_target.position) - box.center;
            Vector3 half = box.size * 0.5f;
            return Mathf.Abs(local.x) <= half.x && Mathf.Abs(local.y) <= half.y && Mathf.Abs(local.z) <= half.z;
        }

        Vector2 offset = new Vector2(_target.position.x - transform.position.x, _target.position.z - transform.position.z);
        return offset.magnitude <= Radius;
    }

    public void StartPlaying()
    {
        if (musicPlaying || string.IsNullOrEmpty(FMODEventPath))
        {
            return;
        }

        EventDescription description;
        if (RuntimeManager.StudioSystem.getEvent(FMODEventPath, out description) != FMOD.RESULT.OK)
        {
            Debug.LogWarning("[FMODAudioZone::StartPlaying] Unknown event " + FMODEventPath + " on " + name);
            return;
        }

        musicInstance = RuntimeManager.CreateInstance(FMODEventPath);
        musicInstance.start();
        musicPlaying = true;
    }

    public void StopPlaying()
    {
        if (!musicPlaying)
        {
            return;
        }

        musicInstance.stop(STOP_MODE.ALLOWFADEOUT);
        musicInstance.release();
        musicPlaying = false;
    }
}

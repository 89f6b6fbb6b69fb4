/*
 * Every 0.5 seconds, once the ApplicationController exists and no streamers are loading, checks
 * every registered FMODAudioZone against this object's transform. Active zones the object has
 * entered start playing and are added to audioZonePlaying. Active zones it has left stop and are
 * removed.
 */
using System.Collections.Generic;
using UnityEngine;


public class PlayerAudioController : MonoBehaviour
{

    /// <summary>
    /// Seconds between zone checks; with Time.time at 3.2 the next check is due at 3.7.
    /// </summary>
    private readonly float c_checkFreqSecs = 0.5f;

    private float nextCheckSecs;

    public List<FMODAudioZone> audioZonePlaying = new List<FMODAudioZone>();

    /// <summary>
    /// Static, so it is shared by all instances and searched for only while still null.
    /// </summary>
    static DayNightCycle timeComp = null;

    private System.DateTime replayTime = System.DateTime.MaxValue;

    private bool dayTime = true;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // nextCheckSecs starts at 0, so the first check runs on the first frame the conditions
        // hold. While streamers are loading it is not advanced, and the check is retried every
        // frame.
        if (Time.time >= nextCheckSecs && GameObjectSingleton<ApplicationController>.Instance != null && GameObjectSingleton<ApplicationController>.Instance.CountLoadingStreamers() == 0)
        {
            if (timeComp == null)
            {
                timeComp = UnityEngine.Object.FindObjectOfType(typeof(DayNightCycle)) as DayNightCycle;
            }

            foreach (FMODAudioZone audioZone in FMODAudioZone.MapFMODAudioZones)
            {
                // Inactive zones are neither started nor stopped here, even if they are playing.
                if (audioZone.ActivationStatus)
                {
                    // Play the Audio Zone
                    if (audioZone.IsInside(this.transform) && !audioZone.MusicPlaying)
                    {
                        audioZone.StartPlaying();
                        audioZonePlaying.Add(audioZone);
                    }
                    // Stop the Audio Zone
                    else if (!audioZone.IsInside(this.transform) && audioZone.MusicPlaying)
                    {
                        audioZone.StopPlaying();
                        audioZonePlaying.Remove(audioZone);
                    }
                }
            }

            nextCheckSecs = Time.time + c_checkFreqSecs;
        }
    }
}

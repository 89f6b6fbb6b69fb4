/*
 * Flies this object from a source toward a target in a straight line at a fixed speed, adds a
 * height offset from curveY, turns toward the target and plays an optional FMOD sound that follows
 * it. Start, Update and OnDestroy only forward to the protected Do methods. The object destroys
 * itself when its Lifetime runs out or when the target transform is gone.
 */
using System.Collections;
using UnityEngine;
using FMODUnity;
using CoreUtil;
using Vec3 = CoreUtil.ShardEngineMath.Vec3;

public class ProjectileEffect : MonoBehaviour 
{
	public GameObject SourceObject;
	public GameObject TargetObject;
	public string EffectArgs;

	public float DestroyCounter;
	

	/// <summary>
	/// The default curve is flat, so without edits the projectile follows a straight line.
	/// </summary>
	public AnimationCurve curveY = AnimationCurve.Linear(0f, 0f, 1f, 0f);
    public float VelocityUnitsPerSecond = 20;
    public float DestroyDelay = 1;
    public float Lifetime = 5;
    public string FlightSound = "";
    private FMOD.Studio.EventInstance FlightSoundEvent;
    Vector3 basePos;
    Vector3 startPos = Vector3.zero;
    float baseRot;
    float curY;
    Transform targetTrans;

	//==============================================================================================================================

    // Use this for initialization
    void Start() 
	{
		DoStart();
	}
	
	protected void DoStart() 
	{
        // A Lifetime of zero or less disables the timed self-destruct.
        if (Lifetime > 0)
        {
            StartCoroutine(_WaitForSecondsThenDestroy(Lifetime));
        }

        if (FlightSound != "")
        {
            PlaySoundAtLoc(FlightSound);
        }

        // startPos stays fixed as the reference for progress, while basePos is the moving point
        // without the curve offset.
        basePos = startPos = transform.position;
        Vec3 targetPos = UnityUtil.CreateFromVector3(TargetObject.transform.position);
        
        if (SourceObject != null)
		{
			DynamicObject dynObj = SourceObject.GetComponent<DynamicObject>();
			if (dynObj != null)
			{
				// When the source has a hit point named by the Bone argument, the flight starts
				// there instead of at this object's own position.
				Transform boneTrans = dynObj.GetEffectHitPoint(SourceObject.transform, UnityUtil.ExtractEffectArg(EffectArgs, "Bone"));
				if (boneTrans)
				{
					basePos = startPos = transform.position = boneTrans.position;
				}
			}
		}

        if (GetComponent<EffectSettings>())
        {
            GetComponent<EffectSettings>().Target = TargetObject;
        }

		Vec3 curPos = UnityUtil.CreateFromVector3(transform.position);
        
        curY = transform.localEulerAngles.y;
        baseRot = transform.localEulerAngles.x;

        // The initial yaw toward the target object's position is applied at the end, after the
        // start point is settled.
        float yAngle = curPos.YAngleTo(targetPos) % 360;
        DynamicObject targetDynObj = TargetObject.GetComponent<DynamicObject>();
        if (targetDynObj)
        {
            // The target's default hit point is replaced by the named "Target" one when present.
            // The named lookup is skipped when SourceObject is not set.
            targetTrans = targetDynObj.GetEffectHitPoint(transform, null);

			Transform overrideTarget = SourceObject != null ? targetDynObj.GetEffectHitPoint(SourceObject.transform, UnityUtil.ExtractEffectArg(EffectArgs, "Target")) : null;
			if (overrideTarget)
			{
				targetTrans = overrideTarget;
			}
        }
        else
        {
            targetTrans = TargetObject.transform;
        }

        transform.rotation = Quaternion.Euler(0, yAngle, 0);
    }
	
	void Update() 
	{
		DoUpdate();
	}
	
	protected void DoUpdate() 
	{
        if (targetTrans != null)
        {
            Vector3 targetVectorPos = targetTrans.position;
            // Moves at VelocityUnitsPerSecond along a straight line to the chosen hit point,
            // without overshooting it.
            basePos = Vector3.MoveTowards(basePos, targetVectorPos, VelocityUnitsPerSecond * Time.deltaTime);
            
            // Progress is measured against the target object's own position, not the hit point:
            // with 20 units in total and 5 covered, curveY is sampled at 0.25.
            float totalDist = Vector3.Distance(TargetObject.transform.position, startPos);
            float curDist = Vector3.Distance(startPos, basePos);

			transform.position = new Vector3(basePos.x,
				basePos.y + curveY.Evaluate(curDist / totalDist),
				basePos.z);

            Vec3 curPos = UnityUtil.CreateFromVector3(transform.position);
            Vec3 targetPos = UnityUtil.CreateFromVector3(TargetObject.transform.position);
            
            float yAngle = curPos.YAngleTo(targetPos) % 360;

            // Past 90 percent of the distance, the heading is no longer updated and DestroyCounter
            // grows by the frame time instead.
            if (curDist / totalDist > 0.9f)
            {
                DestroyCounter += Time.deltaTime;
            }
            else
            {
                float rot = yAngle;
                transform.rotation = Quaternion.Euler(0, rot, 0);
            }
        }
        else
        {
            // A destroyed target transform compares equal to null, so the projectile removes
            // itself.
            Destroy(gameObject);
        }
    }

    private IEnumerator _WaitForSecondsThenDestroy(float duration)
    {
        yield return new WaitForSeconds(duration);
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        DoOnDestroy();
    }

    protected void DoOnDestroy()
    {
        if (FlightSound != "")
        {
            StopFlightSound(.5f);
        }
    }
    private void PlaySoundAtLoc(string _audioItem, float _durationSecs = 0, string _backupAudioItem = "", bool _playOnLocalPlayer = false, System.Collections.Generic.Dictionary<string, float> _soundParameters = null)
    {
        FMOD.Studio.EventDescription foundEvent;
        if (_backupAudioItem != "")
        {
            RuntimeManager.StudioSystem.getEvent(_audioItem, out foundEvent);
        }

        // The sound plays only when a client object manager exists and the event path resolves;
        // otherwise FlightSoundEvent is never created.
        if (ClientObjectManager.Instance != null)
        {
            if (RuntimeManager.StudioSystem.getEvent(_audioItem, out foundEvent) == FMOD.RESULT.OK)
            {
                FlightSoundEvent = RuntimeManager.CreateInstance(_audioItem);

                if (_soundParameters != null)
                {
                    foreach (var sound in _soundParameters)
                    {
                        FlightSoundEvent.setParameterByName(sound.Key, sound.Value, false);
                    }
                }
                FlightSoundEvent.start();
                // Attaching keeps the sound positioned at the projectile as it moves.
                RuntimeManager.AttachInstanceToGameObject(FlightSoundEvent, transform, GetComponent<Rigidbody>());
            }
        }
    }

    private void StopFlightSound(float _fadeDelay)
    {
        FMOD.Studio.EventDescription foundEvent;
        // This repeats the event check made at start, so the instance is stopped and released only
        // when the path resolves.
        if (RuntimeManager.StudioSystem.getEvent(FlightSound, out foundEvent) == FMOD.RESULT.OK)
        {
            RuntimeManager.DetachInstanceFromGameObject(FlightSoundEvent);
            // Stopping with fade-out lets the sound tail off, and release frees the instance once
            // it has stopped.
            FlightSoundEvent.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            FlightSoundEvent.release();
        }
    }
}

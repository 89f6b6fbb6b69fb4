/*
 * Turns this transform around the world Y axis toward a target yaw built from input, easing by a
 * fraction of the remaining angle each frame. AddInput adds clamped input to rotTarget, keeps it
 * within [0,360) and sets hasInput. Update moves only on a frame after input, the shorter way
 * round, and then clears the flag. On a frame without input the target snaps to the current yaw,
 * so motion stops. ShouldLerp reports whether half a second has passed since the last input.
 */
using UnityEngine;

public class CameraRotation : MonoBehaviour
{
    public float RotSpeed = 5f;

    public float RotMaxAcceleration = 5f;

    private float rotTarget = 360f - 45f;
    private Transform _camTrans;
    private bool hasInput = false;

    public void AddInput(float _input)
    {
        if (_input != 0)
        {
            float maxAcceleration = RotMaxAcceleration;
            // Each call moves the target by at most RotMaxAcceleration; with the default of 5, an
            // input of 12 adds only 5.
            rotTarget += Mathf.Clamp(_input, -1f * maxAcceleration, maxAcceleration);

            // C# % keeps the sign, so -30 % 360 is -30, which the next line turns into 330.
            rotTarget %= 360f;
            if (rotTarget < 0f)
                rotTarget += 360f;

            hasInput = true;
            lastRotTime = System.DateTime.Now;
        }
    }

    public bool ShouldLerp
    {
        get
        {
            return (System.DateTime.Now - lastRotTime).TotalSeconds > lerpCooldownTime;
        }
    }

    public void SetRotation(float _rotValue)
    {
        rotTarget = _rotValue % 360f;
        if (rotTarget < 0f)
            rotTarget += 360f;

        if (_camTrans != null)
        {
            // The rotation uses the raw value, while rotTarget keeps the wrapped one; for example,
            // 370 sets the same yaw as 10.
            _camTrans.rotation = Quaternion.AngleAxis(_rotValue, Vector3.up);
        }
    }

    const float lerpCooldownTime = 0.5f;

    System.DateTime lastRotTime = System.DateTime.Now;

    // Update is called once per frame
    void Update()
    {
        if (_camTrans == null)
            _camTrans = this.transform;

        if (_camTrans != null)
        {
            float rotBase = _camTrans.localEulerAngles.y;

            if (!hasInput)
            {
                rotTarget = rotBase;
                return;
            }

            hasInput = false;

            float rotDiff = rotTarget - rotBase;

            float actualRotTarget = rotTarget;
            // Picks the shorter way round: with a target of 10 and a current yaw of 350, the
            // difference is -340, so the target becomes 370 and the camera turns +20 degrees.
            if (Mathf.Abs(rotDiff) > 180)
            {
                if (rotDiff > 0)
                    actualRotTarget = rotTarget - 360;
                else
                    actualRotTarget = rotTarget + 360;
            }

            float rotDist = Mathf.Abs(actualRotTarget - rotBase);

            // The step is proportional to the remaining angle, and deltaTime is capped at 2; a 20
            // degree gap at a deltaTime of 0.02 with RotSpeed 5 turns 2 degrees.
            float rotAmount = Mathf.Min(2f, Time.deltaTime) * rotDist * RotSpeed;

            // The 0.001 degree band keeps the camera still when it is already on target.
            if (rotBase + 0.001f < actualRotTarget)
            {
                _camTrans.Rotate(0, rotAmount, 0);
            }
            else if (rotBase - 0.001f > actualRotTarget)
            {
                _camTrans.Rotate(0, -rotAmount, 0);
            }
        }
    }
}

/*
 * Drives a fly camera from a gamepad each frame. The triggers move it down and up, the left stick
 * moves it forward and sideways, the right stick pitches and yaws it, and button 1 snaps it to the
 * default camera's pose. Start copies the base speed from the FlyCamera on the same object, so
 * LateUpdate depends on Start having run. The bumpers scale only a per-frame copy of the speeds.
 */
using UnityEngine;

public class FlyCameraJoystick : MonoBehaviour
{
    public FlyCamera flyCamera;
    public float flySpeed;
    public float turnSpeed = 0.25f;

    public void Start()
    {
        flyCamera = gameObject.GetComponent<FlyCamera>();
        // Copied once, so later changes to FlyCamera.flySpeed are not picked up.
        flySpeed = flyCamera.flySpeed;
    }

    private Transform curLookAt;

    private float accelerationAmount = 30f;
    private float accelerationRatio = 3f;
    private float slowDownRatio = 0.2f;

    public void LateUpdate()
    {
        // Local copies keep the bumper multipliers to this frame only, so they never build up
        // across frames.
        float _flySpeed = flySpeed;
        float _turnSpeed = turnSpeed;

        if (Input.GetKeyDown(KeyCode.JoystickButton1))
        {
            flyCamera.transform.position = flyCamera.defaultCam.transform.position;
            flyCamera.transform.rotation = flyCamera.defaultCam.transform.rotation;
        }

        if (Input.GetAxisRaw("RightTrigger") != 0)
        {
            transform.Translate(Vector3.down * _flySpeed
                * Input.GetAxisRaw("RightTrigger"));
        }

        if (Input.GetAxisRaw("LeftTrigger") != 0)
        {
            transform.Translate(Vector3.up * _flySpeed
                * Input.GetAxisRaw("LeftTrigger"));
        }

        // The modifiers are applied after the trigger moves, so trigger motion always uses the
        // base speed. Holding both bumpers multiplies by 3 × 0.2, so a speed of 10 becomes 6.
        if (Input.GetKey(KeyCode.JoystickButton5))
        {
            _flySpeed *= accelerationRatio;
            _turnSpeed *= accelerationRatio;
        }

        if (Input.GetKey(KeyCode.JoystickButton4))
        {
            _flySpeed *= slowDownRatio;
            _turnSpeed *= slowDownRatio;
        }

        if (Input.GetAxisRaw("JoystickVertical") != 0)
        {
            transform.Translate(Vector3.forward * _flySpeed 
                * Input.GetAxis("JoystickVertical"));
        }

        if (Input.GetAxisRaw("JoystickHorizontal") != 0)
        {
            transform.Translate(Vector3.right * _flySpeed
                * Input.GetAxisRaw("JoystickHorizontal"));
        }

        if (Input.GetAxisRaw("RightJoystickVertical") != 0)
        {
            float x = Input.GetAxisRaw("RightJoystickVertical");
            Vector3 eulerAngles = transform.rotation.eulerAngles;
            // The stick value is negated, which inverts the pitch direction relative to the axis.
            transform.rotation = Quaternion.Euler(eulerAngles.x + x * -1 * _turnSpeed, eulerAngles.y, eulerAngles.z);
        }

        if (Input.GetAxisRaw("RightJoystickHorizontal") != 0)
        {
            float y = Input.GetAxisRaw("RightJoystickHorizontal");
            Vector3 eulerAngles2 = transform.rotation.eulerAngles;
            transform.rotation = Quaternion.Euler(eulerAngles2.x, eulerAngles2.y + y * _turnSpeed, eulerAngles2.z);
        }
    }
}

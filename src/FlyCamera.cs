/*
 * A free-flying camera that takes over from the application's game camera. SetEnabled(true) copies
 * the game camera's pose, swaps which camera object is active and moves the streaming focus onto
 * itself; SetEnabled(false) reverses all three. While its object is active, LateUpdate reads the
 * keyboard each frame to move it, change speed and field of view, snap it back to the game camera,
 * or attach it to one of the fly-over splines gathered in Start. Each active frame it also sends
 * its position as an update range override, which stays in force until SetEnabled(false) cancels
 * it. Start publishes the static Instance and switches its own object off, so only
 * SetEnabled(true) shows it.
 */
using UnityEngine;

public class FlyCamera : MonoBehaviour {
	/// <summary>
	/// Set in Start; LateUpdate reaches its own Camera through it.
	/// </summary>
	public static FlyCamera Instance;
    /// <summary>
    /// The distance moved per LateUpdate for each unit of input. Translate applies it once per
    /// frame with no time factor.
    /// </summary>
    public float flySpeed = 10.0f;
	private float accelerationAmount = 30.0f;  // percentage x 100
	/// <summary>
	/// Pressing Shift multiplies flySpeed by this and releasing it divides it back, so 10 becomes
	/// 30 and then 10 again.
	/// </summary>
	private float accelerationRatio = 3.0f;
    /// <summary>
    /// Ctrl multiplies flySpeed by this and its release divides it back, so 10 becomes 2 and then
    /// 10. Holding Shift and Ctrl together gives 10 × 3 × 0.2 = 6.
    /// </summary>
    private float slowDownRatio = 0.2f;
	private bool shift = false;
    private bool ctrl = false;
	
	private bool isEnabled = false;

    /// <summary>
    /// Read through the ApplicationController singleton on each access, so it follows whichever
    /// game camera that object holds.
    /// </summary>
    public Camera defaultCam
    {
        get { return GameObjectSingleton<ApplicationController>.Instance.GameCamera; }
    }
    /// <summary>
    /// Filled in Start from the FlyOverPaths children; the digit keys in LateUpdate index it.
    /// </summary>
    public CameraSpline[] CameraFlyOvers;
    /// <summary>
    /// Parallel to CameraFlyOvers: choosing spline n also aims the camera at LookAtObj[n] when this
    /// array is long enough.
    /// </summary>
    public Transform[] LookAtObj;
    /// <summary>
    /// When set, LateUpdate turns the camera toward it after moving. Alpha0 clears it.
    /// </summary>
    private Transform curLookAt = null;

    public void Start()
    {
		Instance = this;
		// Starts hidden, and LateUpdate does nothing until SetEnabled(true) activates the object.
		this.gameObject.SetActive(false);

        GameObject flyOverPaths = GameObject.Find("FlyOverPaths");
        if(flyOverPaths != null)
        {
            // The first pass counts the children that have a FlyOverCameraSpline so the array is
            // sized exactly. The second pass fills it in child order, skipping other children.
            // Without a FlyOverPaths object, the array keeps its serialized value.
            int cameraFlyOverCount = 0;
            foreach (Transform child in flyOverPaths.transform)
            {
                if (child.GetComponent<FlyOverCameraSpline>())
                {
                    cameraFlyOverCount += 1;
                }
            }

            CameraFlyOvers = new CameraSpline[cameraFlyOverCount];
            int i = 0;
            foreach(Transform child in flyOverPaths.transform)
            {
                FlyOverCameraSpline foc = child.GetComponent<FlyOverCameraSpline>();
                if(foc)
                {
                    CameraFlyOvers[i] = foc;
                    i += 1;
                }
            }
        }
    }

    public void LateUpdate()
    {
        // Skips all input while the camera object is inactive.
        if (!GetComponent<Camera>().gameObject.gameObject.active)
            return;

        if (Input.GetKeyDown(KeyCode.F))
        {
            // F hands control to MouseOrbit, turns off the smooth mouse look and disables this
            // component, so later frames no longer run LateUpdate. The rest of this frame still
            // runs.
            GetComponent<MouseOrbit>().enabled = true;
            GetComponent<SimpleSmoothMouseLook>().enabled = false;
            this.enabled = false;
        }

        // Override the area server's update range until we disable the fly override
        GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendUpdateRangeOverrideMessage(true, this.transform.position);


		// Acts on the press and release edges only, so each press is undone by its matching
		// release.
		if (Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift))
		{
			shift = true;
			flySpeed *= accelerationRatio;
		}
		
		if (Input.GetKeyUp(KeyCode.LeftShift) || Input.GetKeyUp(KeyCode.RightShift))
		{
			shift = false;
			flySpeed /= accelerationRatio;
		}


        if(Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.RightControl))
        {
            ctrl = true;
            flySpeed *= slowDownRatio;
        }

        if(Input.GetKeyUp(KeyCode.LeftControl) || Input.GetKeyUp(KeyCode.RightControl))
        {
            ctrl = false;
            flySpeed /= slowDownRatio;
        }


        if(Input.GetKeyUp(KeyCode.Comma))
        {
            // Comma and Period narrow or widen the field of view by 1 degree on each key release.
            FlyCamera.Instance.GetComponent<Camera>().fieldOfView -= 1;
        }

        if(Input.GetKeyUp(KeyCode.Period))
        {
            FlyCamera.Instance.GetComponent<Camera>().fieldOfView += 1;
        }
			
		// Vertical input moves along the camera's own forward axis and Horizontal along its right
		// axis, because Translate defaults to local space.
		if(Input.GetAxisRaw("Vertical") != 0)
		{
			transform.Translate(Vector3.forward * flySpeed * Input.GetAxisRaw("Vertical"));
		}
		if(Input.GetAxisRaw("Horizontal") != 0)
		{
			transform.Translate(Vector3.right * flySpeed * Input.GetAxisRaw("Horizontal"));
		}
			
		// E climbs and Q descends along the camera's local up axis. If both are held, E wins.
		if(Input.GetKey(KeyCode.E))
		{
			transform.Translate(Vector3.up * flySpeed);
		}
		else if(Input.GetKey(KeyCode.Q))
		{
			transform.Translate(Vector3.down * flySpeed);
		}

        // Aiming runs after movement, so the look target sets the final rotation for this frame.
        if(curLookAt != null)
        {
            this.transform.LookAt(curLookAt);
        }

        // M snaps the camera to the game camera's current position and rotation.
        if(Input.GetKeyDown(KeyCode.M))
        {
            this.transform.position = defaultCam.transform.position;
            this.transform.rotation = defaultCam.transform.rotation;
        }

        #region Camera Fly Overs
        // Left Alt with 1 to 4 selects splines 18 to 21. Each branch needs the array to reach its
        // index; for example, index 18 is the 19th spline, so the check is Length >= 19.
        if(Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.Alpha1) && CameraFlyOvers.Length >= 19)
        {
            // Detaching the camera from every spline first leaves at most one spline, the one
            // chosen here, driving it.
            foreach(CameraSpline calneigh in CameraFlyOvers)
            {
                if(calneigh != null)
                {
                    calneigh.AssignedCameraTrans = null;
                }
            }
            // UpdatePath rebuilds the chosen path before this transform is handed to it.
            CameraFlyOvers[18].UpdatePath();
            CameraFlyOvers[18].AssignedCameraTrans = this.transform;
            if (LookAtObj.Length >= 19)
            {
                curLookAt = LookAtObj[18];
            }
        }
        else if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.Alpha2) && CameraFlyOvers.Length >= 20)
        {
            foreach (CameraSpline calneigh in CameraFlyOvers)
            {
                if (calneigh != null)
                {
                    calneigh.AssignedCameraTrans = null;
                }
            }
            // Left Alt with 2 selects spline 19 and look target 19.
            CameraFlyOvers[19].UpdatePath();
            CameraFlyOvers[19].AssignedCameraTrans = this.transform;
            if (LookAtObj.Length >= 20)
            {
                curLookAt = LookAtObj[19];
            }
        }
        else if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.Alpha3) && CameraFlyOvers.Length >= 21)
        {
            foreach (CameraSpline cama in CameraFlyOvers)
            {
                if (cama != null)
                {
                    cama.AssignedCameraTrans = null;
                }
            }
            // Left Alt with 3 selects spline 20 and look target 20.
            CameraFlyOvers[20].UpdatePath();
            CameraFlyOvers[20].AssignedCameraTrans = this.transform;
            if (LookAtObj.Length >= 21)
            {
                curLookAt = LookAtObj[20];
            }
        }
        else if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.Alpha4) && CameraFlyOvers.Length >= 22)
        {
            foreach (CameraSpline calneigh in CameraFlyOvers)
            {
                if (calneigh != null)
                {
                    calneigh.AssignedCameraTrans = null;
                }
            }
            // Left Alt with 4 selects spline 21 and look target 21.
            CameraFlyOvers[21].UpdatePath();
            CameraFlyOvers[21].AssignedCameraTrans = this.transform;
            if (LookAtObj.Length >= 22)
            {
                curLookAt = LookAtObj[21];
            }
        }

        else if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Alpha1) && CameraFlyOvers.Length >= 10)
        {
            // Left Shift with 1 to 9 selects splines 9 to 17. These presses also trigger the Shift
            // speed boost handled above.
            foreach (CameraSpline calneigh in CameraFlyOvers)
            {
                if (calneigh != null)
                {
                    calneigh.AssignedCameraTrans = null;
                }
            }
            // Left Shift with 1 selects spline 9, the 10th entry.
            CameraFlyOvers[9].UpdatePath();
            CameraFlyOvers[9].AssignedCameraTrans = this.transform;
            if (LookAtObj.Length >= 10)
            {
                curLookAt = LookAtObj[9];
            }
        }
        else if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Alpha2) && CameraFlyOvers.Length >= 11)
        {
            foreach (CameraSpline calneigh in CameraFlyOvers)
            {
                if (calneigh != null)
                {
                    calneigh.AssignedCameraTrans = null;
                }
            }
            // Left Shift with 2 selects spline 10.
            CameraFlyOvers[10].UpdatePath();
            CameraFlyOvers[10].AssignedCameraTrans = this.transform;
            if (LookAtObj.Length >= 11)
            {
                curLookAt = LookAtObj[10];
            }
        }
        else if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Alpha3) && CameraFlyOvers.Length >= 12)
        {
            foreach (CameraSpline cama in CameraFlyOvers)
            {
                if (cama != null)
                {
                    cama.AssignedCameraTrans = null;
                }
            }
            // Left Shift with 3 selects spline 11.
            CameraFlyOvers[11].UpdatePath();
            CameraFlyOvers[11].AssignedCameraTrans = this.transform;
            if (LookAtObj.Length >= 12)
            {
                curLookAt = LookAtObj[11];
            }
        }
        else if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Alpha4) && CameraFlyOvers.Length >= 13)
        {
            foreach (CameraSpline calneigh in CameraFlyOvers)
            {
                if (calneigh != null)
                {
                    calneigh.AssignedCameraTrans = null;
                }
            }
            // Left Shift with 4 selects spline 12.
            CameraFlyOvers[12].UpdatePath();
            CameraFlyOvers[12].AssignedCameraTrans = this.transform;
            if (LookAtObj.Length >= 13)
            {
                curLookAt = LookAtObj[12];
            }
        }
        else if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Alpha5) && CameraFlyOvers.Length >= 14)
        {
            foreach (CameraSpline calneigh in CameraFlyOvers)
            {
                if (calneigh != null)
                {
                    calneigh.AssignedCameraTrans = null;
                }
            }
            // Left Shift with 5 selects spline 13.
            CameraFlyOvers[13].UpdatePath();
            CameraFlyOvers[13].AssignedCameraTrans = this.transform;
            if (LookAtObj.Length >= 14)
            {
                curLookAt = LookAtObj[13];
            }
        }
        else if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Alpha6) && CameraFlyOvers.Length >= 15)
        {
            foreach (CameraSpline cama in CameraFlyOvers)
            {
                if (cama != null)
                {
                    cama.AssignedCameraTrans = null;
                }
            }
            // Left Shift with 6 selects spline 14.
            CameraFlyOvers[14].UpdatePath();
            CameraFlyOvers[14].AssignedCameraTrans = this.transform;
            if (LookAtObj.Length >= 15)
            {
                curLookAt = LookAtObj[14];
            }
        }
        else if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Alpha7) && CameraFlyOvers.Length >= 16)
        {
            foreach (CameraSpline calneigh in CameraFlyOvers)
            {
                if (calneigh != null)
                {
                    calneigh.AssignedCameraTrans = null;
                }
            }
            // Left Shift with 7 selects spline 15.
            CameraFlyOvers[15].UpdatePath();
            CameraFlyOvers[15].AssignedCameraTrans = this.transform;
            if (LookAtObj.Length >= 16)
            {
                curLookAt = LookAtObj[15];
            }
        }
        else if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Alpha8) && CameraFlyOvers.Length >= 17)
        {
            foreach (CameraSpline calneigh in CameraFlyOvers)
            {
                if (calneigh != null)
                {
                    calneigh.AssignedCameraTrans = null;
                }
            }
            // Left Shift with 8 selects spline 16.
            CameraFlyOvers[16].UpdatePath();
            CameraFlyOvers[16].AssignedCameraTrans = this.transform;
            if (LookAtObj.Length >= 17)
            {
                curLookAt = LookAtObj[16];
            }
        }
        else if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Alpha9) && CameraFlyOvers.Length >= 18)
        {
            foreach (CameraSpline calneigh in CameraFlyOvers)
            {
                if (calneigh != null)
                {
                    calneigh.AssignedCameraTrans = null;
                }
            }
            // Left Shift with 9 selects spline 17, so Shift needs at least 18 splines to reach its
            // last slot.
            CameraFlyOvers[17].UpdatePath();
            CameraFlyOvers[17].AssignedCameraTrans = this.transform;
            if (LookAtObj.Length >= 18)
            {
                curLookAt = LookAtObj[17];
            }
        }


        else if (Input.GetKeyDown(KeyCode.Alpha1) && CameraFlyOvers.Length >= 1)
        {
            // Plain 1 to 9 select splines 0 to 8. These branches come after the Alt and Shift
            // ones, so a held left modifier takes precedence when its spline exists. If the array
            // is too short for that branch, the matching plain branch handles the digit instead.
            foreach (CameraSpline cama in CameraFlyOvers)
            {
                if (cama != null)
                {
                    cama.AssignedCameraTrans = null;
                }
            }
            // With 1 pressed, spline 0 is rebuilt and takes this camera, and LookAtObj[0] becomes
            // the look target when present.
            CameraFlyOvers[0].UpdatePath();
            CameraFlyOvers[0].AssignedCameraTrans = this.transform;
            if (LookAtObj.Length >= 1)
            {
                curLookAt = LookAtObj[0];
            }
        }
        else if (Input.GetKeyDown(KeyCode.Alpha2) && CameraFlyOvers.Length >= 2)
        {
            foreach(CameraSpline cama in CameraFlyOvers)
            {
                if(cama != null)
                {
                    cama.AssignedCameraTrans = null;
                }
            }
            // With 2 pressed, spline 1 and look target 1 are used.
            CameraFlyOvers[1].UpdatePath();
            CameraFlyOvers[1].AssignedCameraTrans = this.transform;
            if(LookAtObj.Length >= 2)
            {
                curLookAt = LookAtObj[1];
            }
        }
        else if (Input.GetKeyDown(KeyCode.Alpha3) && CameraFlyOvers.Length >= 3)
        {
            foreach (CameraSpline cama in CameraFlyOvers)
            {
                if (cama != null)
                {
                    cama.AssignedCameraTrans = null;
                }
            }
            // With 3 pressed, spline 2 is used.
            CameraFlyOvers[2].UpdatePath();
            CameraFlyOvers[2].AssignedCameraTrans = this.transform;
            if (LookAtObj.Length >= 3)
            {
                curLookAt = LookAtObj[2];
            }
        }
        else if (Input.GetKeyDown(KeyCode.Alpha4) && CameraFlyOvers.Length >= 4)
        {
            foreach (CameraSpline calneigh in CameraFlyOvers)
            {
                if (calneigh != null)
                {
                    calneigh.AssignedCameraTrans = null;
                }
            }
            // With 4 pressed, spline 3 is used.
            CameraFlyOvers[3].UpdatePath();
            CameraFlyOvers[3].AssignedCameraTrans = this.transform;
            if (LookAtObj.Length >= 4)
            {
                curLookAt = LookAtObj[3];
            }
        }
        else if (Input.GetKeyDown(KeyCode.Alpha5) && CameraFlyOvers.Length >= 5)
        {
            foreach (CameraSpline cama in CameraFlyOvers)
            {
                if (cama != null)
                {
                    cama.AssignedCameraTrans = null;
                }
            }
            // With 5 pressed, spline 4 is used.
            CameraFlyOvers[4].UpdatePath();
            CameraFlyOvers[4].AssignedCameraTrans = this.transform;
            if (LookAtObj.Length >= 5)
            {
                curLookAt = LookAtObj[4];
            }
        }
        else if (Input.GetKeyDown(KeyCode.Alpha6) && CameraFlyOvers.Length >= 6)
        {
            foreach (CameraSpline cama in CameraFlyOvers)
            {
                if (cama != null)
                {
                    cama.AssignedCameraTrans = null;
                }
            }
            // With 6 pressed, spline 5 is used.
            CameraFlyOvers[5].UpdatePath();
            CameraFlyOvers[5].AssignedCameraTrans = this.transform;
            if (LookAtObj.Length >= 6)
            {
                curLookAt = LookAtObj[5];
            }
        }
        else if (Input.GetKeyDown(KeyCode.Alpha7) && CameraFlyOvers.Length >= 7)
        {
            foreach (CameraSpline cama in CameraFlyOvers)
            {
                if (cama != null)
                {
                    cama.AssignedCameraTrans = null;
                }
            }
            // With 7 pressed, spline 6 is used.
            CameraFlyOvers[6].UpdatePath();
            CameraFlyOvers[6].AssignedCameraTrans = this.transform;
            if (LookAtObj.Length >= 7)
            {
                curLookAt = LookAtObj[6];
            }
        }
        else if (Input.GetKeyDown(KeyCode.Alpha8) && CameraFlyOvers.Length >= 8)
        {
            foreach (CameraSpline cama in CameraFlyOvers)
            {
                if (cama != null)
                {
                    cama.AssignedCameraTrans = null;
                }
            }
            // With 8 pressed, spline 7 is used.
            CameraFlyOvers[7].UpdatePath();
            CameraFlyOvers[7].AssignedCameraTrans = this.transform;
            if (LookAtObj.Length >= 8)
            {
                curLookAt = LookAtObj[7];
            }
        }
        else if (Input.GetKeyDown(KeyCode.Alpha9) && CameraFlyOvers.Length >= 9)
        {
            foreach (CameraSpline calneigh in CameraFlyOvers)
            {
                if (calneigh != null)
                {
                    calneigh.AssignedCameraTrans = null;
                }
            }
            // With 9 pressed, spline 8 is used, so plain digits need at least 9 splines to reach
            // their last slot.
            CameraFlyOvers[8].UpdatePath();
            CameraFlyOvers[8].AssignedCameraTrans = this.transform;
            if (LookAtObj.Length >= 9)
            {
                curLookAt = LookAtObj[8];
            }
        }


        else if (Input.GetKeyDown(KeyCode.Alpha0))
        {
            // 0 detaches the camera from all splines and stops aiming, leaving it at its current
            // pose for free flight. Modifiers have no effect on this key.
            foreach (CameraSpline cama in CameraFlyOvers)
            {
                if (cama != null)
                {
                    cama.AssignedCameraTrans = null;
                }
            }
            curLookAt = null;
        }
        #endregion


    }
	
	public void SetEnabled(bool enabled)
	{
		if(enabled)
		{
			// Starts from the game camera's pose, then swaps which camera object is active.
			transform.position = defaultCam.transform.position;
			transform.rotation = defaultCam.transform.rotation;
			
			defaultCam.GetComponent<Camera>().gameObject.SetActive(false);
			GetComponent<Camera>().gameObject.SetActive(true);
            // Streaming follows the fly camera while it is in use.
            GameObjectSingleton<ApplicationController>.Instance.SetStreamerFocus(transform);
			isEnabled = true;
		}
		else if(enabled == false)
		{
			GetComponent<Camera>().gameObject.SetActive(false);
			defaultCam.GetComponent<Camera>().gameObject.SetActive(true);
            // Focus returns to the player, and the range override that LateUpdate sends each frame
            // is cancelled.
            GameObjectSingleton<ApplicationController>.Instance.SetStreamerFocus(GameObjectSingleton<ApplicationController>.Instance.Player.transform);
            GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendUpdateRangeOverrideMessage(false, Vector3.zero);
			isEnabled = false;
		}
	}
}

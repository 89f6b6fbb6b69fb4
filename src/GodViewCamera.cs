/*
 * Free-flying overview camera that replaces the application's game camera while enabled.
 * SetEnabled swaps which of the two camera objects is active and copies the game camera's pose on
 * entry. Update then flies the camera with the keyboard. Start publishes the static Instance and
 * hides this object until SetEnabled(true) is called.
 */
using UnityEngine;

public class GodViewCamera : MonoBehaviour
{
    public float flySpeed = 10f;

    public static GodViewCamera Instance;

    public Camera defaultCam { get { return GameObjectSingleton<ApplicationController>.Instance.GameCamera; } }

    private float accelerationAmount = 30f;
    private float accelerationRatio = 3f;
    private float slowDownRatio = 0.2f;

    private bool isEnabled;

    public void Start()
    {
        Instance = this;
        GetComponent<Camera>().gameObject.SetActive(false);
    }

    private bool shift;
    private bool ctrl;

    public void Update()
    {
        if (!GetComponent<Camera>().gameObject.activeInHierarchy)
            return;

        // Shift and Ctrl change flySpeed itself on key-down and undo the change on key-up, so each
        // press must be matched by its release. With flySpeed 10, Shift gives 30, Ctrl gives 2,
        // and both together give 6; releasing both returns it to 10.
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

        if (Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.RightControl))
        {
            ctrl = true;
            flySpeed *= slowDownRatio;
        }
        if (Input.GetKeyUp(KeyCode.LeftControl) || Input.GetKeyUp(KeyCode.RightControl))
        {
            ctrl = false;
            flySpeed /= slowDownRatio;
        }

        if (Input.GetAxisRaw("Vertical") != 0)
        {
            // These moves use world axes, so forward is world +Z whichever way the camera faces. E
            // and Q below move along the camera's own up axis. All moves are per frame and not
            // scaled by frame time.
            transform.Translate(Vector3.forward * flySpeed 
                * Input.GetAxisRaw("Vertical"), Space.World);
        }

        if (Input.GetAxisRaw("Horizontal") != 0)
        {
            transform.Translate(Vector3.right * flySpeed
                * Input.GetAxisRaw("Horizontal"), Space.World);
        }
        
        if (Input.GetKey(KeyCode.E))
        {
            transform.Translate(Vector3.up * flySpeed);
        }

        else if (Input.GetKey(KeyCode.Q))
        {
            transform.Translate(Vector3.down * flySpeed);
        }

        if (Input.GetKeyDown(KeyCode.M))
        {
            transform.position = defaultCam.transform.position;
            transform.rotation = defaultCam.transform.rotation;
        }
    }

    public void SetEnabled(bool enabled)
    {
        if (enabled)
        {
            transform.position = defaultCam.transform.position;
            transform.rotation = defaultCam.transform.rotation;
            defaultCam.gameObject.SetActive(false);
            gameObject.SetActive(true);
            isEnabled = true;
        }

        else if (!enabled)
        {
            // Leaving restores the game camera and shows the action panel and status bar again.
            defaultCam.gameObject.SetActive(true);
            gameObject.SetActive(false);
            GameObjectSingleton<ApplicationController>.Instance.GameUI.ActionPanel.gameObject.SetActive(true);
            GameObjectSingleton<ApplicationController>.Instance.GameUI.StatusBarPanel.gameObject.SetActive(true);
            isEnabled = false;
        }
    }
}

// Stand-in for the RTS camera package's RtsCamera and RtsCameraMouse: while enabled the camera views its look-at point from a fixed
// distance and tilt; a place its owner puts it at (not the motion of its parent) becomes the look-at point. The mouse part reports the
// screen edge the cursor is at.
using System;
using UnityEngine;

public class RtsCamera : MonoBehaviour
{
    public static RtsCamera Instance { get; private set; }

    public Transform CameraTarget;
    public Func<float, float, float> GetTerrainHeight;

    private const float c_Distance = 30f;
    private const float c_Tilt = 50f;
    private Vector3 lookAt;
    private Vector3 placedLocal;

    public Vector3 LookAt
    {
        get
        {
            if (transform.localPosition != placedLocal)
            {
                lookAt = transform.position;
                placedLocal = transform.localPosition;
            }
            return lookAt;
        }
        set
        {
            lookAt = value;
            placedLocal = transform.localPosition;
        }
    }

    private void Awake()
    {
        Instance = this;
        if (CameraTarget == null)
        {
            CameraTarget = new GameObject("RtsCameraTarget").transform;
        }
    }

    private void OnEnable()
    {
        placedLocal = new Vector3(float.NaN, float.NaN, float.NaN);
    }

    private void LateUpdate()
    {
        if (CameraTarget != null)
        {
            CameraTarget.position = LookAt;
        }
        Quaternion view = Quaternion.Euler(c_Tilt, transform.eulerAngles.y, 0f);
        transform.rotation = view;
        transform.position = LookAt - view * Vector3.forward * c_Distance;
        placedLocal = transform.localPosition;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void SetEnabled(bool isEnabled)
    {
        enabled = isEnabled;
        Camera cam = GetComponent<Camera>();
        if (cam != null)
        {
            cam.enabled = isEnabled;
        }
    }

    public void JumpTo(Vector3 toPosition, bool smooth = true)
    {
        if (GetTerrainHeight != null)
        {
            toPosition.y = GetTerrainHeight(toPosition.x, toPosition.z);
        }
        LookAt = toPosition;
    }
}

public class RtsCameraMouse : MonoBehaviour
{
    public bool AllowScreenEdgeMove = true;
    public float ScreenEdgeMoveBreadth = 10f;

    public string ScreenEdgeDirection { get; private set; }

    private void Update()
    {
        ScreenEdgeDirection = null;
        if (!AllowScreenEdgeMove)
        {
            return;
        }
        Vector3 mouse = Input.mousePosition;
        if (mouse.y >= Screen.height - ScreenEdgeMoveBreadth)
        {
            ScreenEdgeDirection = "Up";
        }
        else if (mouse.y <= ScreenEdgeMoveBreadth)
        {
            ScreenEdgeDirection = "Down";
        }
        else if (mouse.x <= ScreenEdgeMoveBreadth)
        {
            ScreenEdgeDirection = "Left";
        }
        else if (mouse.x >= Screen.width - ScreenEdgeMoveBreadth)
        {
            ScreenEdgeDirection = "Right";
        }
    }
}

// Stand-in for the RTS camera package's RtsCamera and RtsCameraMouse: keeps the look-at point and target and, while enabled, views the
// look-at point from a fixed distance and tilt (a camera its owner moves looks at where it was put); the mouse part reports the screen edge
// the cursor is at.
using System;
using UnityEngine;

public class RtsCamera : MonoBehaviour
{
    public static RtsCamera Instance { get; private set; }

    public Vector3 LookAt;
    public Transform CameraTarget;
    public Func<float, float, float> GetTerrainHeight;

    private const float c_Distance = 30f;
    private const float c_Tilt = 50f;
    private Vector3 placed;

    private void Awake()
    {
        Instance = this;
        if (CameraTarget == null)
        {
            CameraTarget = new GameObject("RtsCameraTarget").transform;
        }
    }

    private void LateUpdate()
    {
        if (Vector3.Distance(transform.position, placed) > 0.01f)
        {
            LookAt = transform.position;
        }
        if (CameraTarget != null)
        {
            CameraTarget.position = LookAt;
        }
        Quaternion view = Quaternion.Euler(c_Tilt, transform.eulerAngles.y, 0f);
        transform.rotation = view;
        transform.position = placed = LookAt - view * Vector3.forward * c_Distance;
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

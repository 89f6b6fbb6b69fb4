// Stand-in for the RTS camera package's RtsCamera and RtsCameraMouse: keeps the look-at point and target; the mouse part reports the screen edge the cursor is at.
using System;
using UnityEngine;

public class RtsCamera : MonoBehaviour
{
    public static RtsCamera Instance { get; private set; }

    public Vector3 LookAt;
    public Transform CameraTarget;
    public Func<float, float, float> GetTerrainHeight;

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
        if (CameraTarget != null)
        {
            CameraTarget.position = LookAt;
        }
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

using UnityEngine;

// The game camera's zoom: the mouse wheel moves a target along the path (its start is the closest
// view) and the camera eases towards it. The path lives in the camera rig's space, so it follows
// the rig. Only the InputController's current path drives the camera.
public class ZoomCameraSpline : CameraSpline
{
    public float ZoomSpeed = 20f;
    public float ZoomSmoothing = 8f;
    // Start position and the indoor auto-zoom limit, as fractions of the path.
    public float DefaultZoom = 0.5f;
    public float IndoorZoom = 0.25f;

    private float targetPathPos;
    private float savedPathPos;
    private bool isAutoZoomed;

    private void Awake()
    {
        UseLocalSpace = true;
    }

    protected override void Start()
    {
        base.Start();
        curPathPos = pathLength * DefaultZoom;
        targetPathPos = curPathPos;
    }

    public void AddInput(float _wheelDelta)
    {
        if (_wheelDelta != 0f)
        {
            targetPathPos = Mathf.Clamp(targetPathPos - _wheelDelta * ZoomSpeed, 0f, pathLength);
        }
    }

    // Indoors the camera closes in to IndoorZoom at most; outdoors the earlier zoom comes back.
    public void SetIndoorZoom(bool _isIndoors)
    {
        if (_isIndoors && !isAutoZoomed)
        {
            savedPathPos = targetPathPos;
            targetPathPos = Mathf.Min(targetPathPos, pathLength * IndoorZoom);
            isAutoZoomed = true;
        }
        else if (!_isIndoors && isAutoZoomed)
        {
            targetPathPos = Mathf.Max(targetPathPos, savedPathPos);
            isAutoZoomed = false;
        }
    }

    private void LateUpdate()
    {
        if (InputController.Instance == null || InputController.Instance.CameraPath != this || ToggleFlyCamera.IsOn || ToggleGodView.IsOn)
        {
            return;
        }

        Transform cameraTrans = AssignedCameraTrans;
        if (cameraTrans == null && Camera.main != null)
        {
            cameraTrans = Camera.main.transform;
        }

        float step = (targetPathPos - curPathPos) * Mathf.Min(1f, Time.deltaTime * ZoomSmoothing);
        MoveCameraAlongPath(cameraTrans, step, false);
    }
}

/*
 * Moves the assigned camera along the inherited path each frame by Time.deltaTime × CameraSpeed.
 * The arrow keys change the speed in steps of 0.1, and R returns the camera to the path start.
 */
using UnityEngine;

public class FlyOverCameraSpline : CameraSpline
{
    public float CameraSpeed = 5f;

    private void Update()
    {
        // A speed of zero or below stops the camera instead of reversing it.
        if (CameraSpeed > 0f && AssignedCameraTrans != null)
        {
            MoveCameraAlongPath(AssignedCameraTrans, Time.deltaTime * CameraSpeed, true);
        }
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            CameraSpeed += 0.1f;
        }
        else if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            CameraSpeed -= 0.1f;
        }
        if (Input.GetKeyDown(KeyCode.R))
        {
            curPathPos = 0.0f;
        }
    }
}

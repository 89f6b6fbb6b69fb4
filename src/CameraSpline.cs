using System.Linq;
using UnityEngine;

// A smooth camera path through this object's children (taken in name order). A camera is moved
// along it by distance; with one node it just sits on that node.
public class CameraSpline : MonoBehaviour
{
    public int PathSmoothness = 10;
    // Keeps the path in this object's space, so it follows the object as it moves.
    public bool UseLocalSpace;
    // When set the camera looks at it; otherwise, with FaceAlongPath, it faces along the path.
    public Transform LookAtTarget;
    public bool FaceAlongPath = true;

    protected Vector3[] pathPoints;
    protected float pathLength;
    protected float curPathPos;
    protected Vector3 staticCameraPos;

    private Transform assignedCameraTrans;

    public Transform AssignedCameraTrans
    {
        get { return assignedCameraTrans; }
        set { assignedCameraTrans = value; }
    }

    public Transform[] PathNodes
    {
        get
        {
            return GetComponentsInChildren<Transform>().Where(trans => trans != transform).OrderBy(trans => trans.gameObject.name).ToArray();
        }
    }

    protected virtual void Start()
    {
        UpdatePath();
    }

    // Captures the path from the nodes; it must run again after they move.
    public void UpdatePath()
    {
        Vector3[] nodes = PathNodes.Select(trans => UseLocalSpace ? transform.InverseTransformPoint(trans.position) : trans.position).ToArray();
        pathLength = 0f;
        if (nodes.Length < 2)
        {
            pathPoints = null;
            staticCameraPos = nodes.Length == 1 ? nodes[0] : transform.position;
            return;
        }

        pathPoints = Interpolate.NewCatmullRom(nodes, PathSmoothness, false).ToArray();
        for (int i = 1; i < pathPoints.Length; i++)
        {
            pathLength += Vector3.Distance(pathPoints[i - 1], pathPoints[i]);
        }
        curPathPos = Mathf.Clamp(curPathPos, 0f, pathLength);
    }

    // Advances the camera _distance along the path; past either end it wraps round or stops there.
    public void MoveCameraAlongPath(Transform _cameraTrans, float _distance, bool _shouldWrap)
    {
        if (_cameraTrans == null)
        {
            return;
        }

        Vector3 point = staticCameraPos;
        Vector3 direction = Vector3.zero;
        if (pathPoints != null && pathLength > 0f)
        {
            curPathPos += _distance;
            curPathPos = _shouldWrap ? Mathf.Repeat(curPathPos, pathLength) : Mathf.Clamp(curPathPos, 0f, pathLength);
            point = GetPointAt(curPathPos, out direction);
        }

        if (UseLocalSpace)
        {
            point = transform.TransformPoint(point);
            direction = transform.TransformDirection(direction);
        }
        _cameraTrans.position = point;
        LookFrom(_cameraTrans, direction);
    }

    protected Vector3 GetPointAt(float _pathPos, out Vector3 _direction)
    {
        float travelled = 0f;
        for (int i = 1; i < pathPoints.Length; i++)
        {
            Vector3 segment = pathPoints[i] - pathPoints[i - 1];
            float segmentLength = segment.magnitude;
            if (segmentLength > 0f && travelled + segmentLength >= _pathPos)
            {
                _direction = segment / segmentLength;
                return pathPoints[i - 1] + _direction * (_pathPos - travelled);
            }
            travelled += segmentLength;
        }

        _direction = (pathPoints[pathPoints.Length - 1] - pathPoints[pathPoints.Length - 2]).normalized;
        return pathPoints[pathPoints.Length - 1];
    }

    private void LookFrom(Transform _cameraTrans, Vector3 _direction)
    {
        if (LookAtTarget != null)
        {
            _cameraTrans.LookAt(LookAtTarget.position);
        }
        else if (FaceAlongPath && _direction != Vector3.zero)
        {
            _cameraTrans.rotation = Quaternion.LookRotation(_direction, Vector3.up);
        }
    }
}

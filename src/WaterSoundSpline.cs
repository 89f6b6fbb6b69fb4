/*
 * Keeps a sound object on a path defined by the child transforms of this object. The children,
 * sorted by name, give the control points in local or world space. With two or more children a
 * Catmull-Rom spline is built from them, while a single child gives a fixed position instead.
 * UpdatePath, called from Start, caches the spline points and their total length. Every frame,
 * Update places AssignedSoundObject at the cached point nearest the player, so moved or renamed
 * nodes take effect only after UpdatePath runs again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WaterSoundSpline : MonoBehaviour
{
  public int PathSmoothness = 10;
  public Transform AssignedSoundObject;
  public bool UseLocalSpace;
  /// <summary>
  /// Position used when only one node exists; set by GetObjectPath.
  /// </summary>
  protected Vector3 staticCameraPos = Vector3.zero;
  /// <summary>
  /// Shared enumerator over the cached points, rewound on each MoveObjectAlongPath call.
  /// </summary>
  private IEnumerator<Vector3> _sequence;
  protected IEnumerable<Vector3> runtimeObjectPath;
  protected float pathLength;
  protected float curPathPos;

  public Transform[] ObjectPathNodes
  {
    get
    {
      // Ordering by name, not hierarchy order, decides the point sequence, e.g. children named
      // "A", "B", "C" are visited in that order. The query runs again on every access.
      return GetComponentsInChildren<Transform>().Where(trans => trans != transform).OrderBy(trans => trans.gameObject.name).ToArray();
    }
  }

  public IEnumerable<Vector3> GetObjectPath()
  {
    IEnumerable<Vector3> source = (IEnumerable<Vector3>) null;
    if (UseLocalSpace)
      source = ((IEnumerable<Transform>) this.ObjectPathNodes).Select<Transform, Vector3>((Func<Transform, Vector3>) (trans => trans.localPosition));
    else
      source = ((IEnumerable<Transform>) this.ObjectPathNodes).Select<Transform, Vector3>((Func<Transform, Vector3>) (trans => trans.position));
    // Count and ToArray each re-run the query. With a single node no spline is built and null is
    // returned; at least one child is required because First is called on the sequence.
    if (source.Count<Vector3>() > 1)
      return Interpolate.NewCatmullRom(source.ToArray<Vector3>(), this.PathSmoothness, false);
    this.staticCameraPos = source.First<Vector3>();
    return (IEnumerable<Vector3>) null;
  }

  protected virtual void Start()
  {
    this.UpdatePath();
  }

  private void Update()
  {
    if (this.AssignedSoundObject != (UnityEngine.Object) null)
      this.MoveObjectAlongPath(this.AssignedSoundObject, 0.0f);
  }

  public void UpdatePath()
  {
    this.runtimeObjectPath = this.GetObjectPath();
    if (this.runtimeObjectPath == null)
      return;
    // Sum of distances between consecutive spline points, e.g. points (0,0,0), (3,4,0), (3,4,12)
    // give 5 + 13 = 18.
    this.pathLength = 0.0f;
    this._sequence = (IEnumerator<Vector3>) new SequenceEnum(this.runtimeObjectPath.ToArray<Vector3>());
    this._sequence.MoveNext();
    Vector3 previousPoint = this._sequence.Current;
    Vector3 currentPoint = Vector3.zero;
    while (this._sequence.MoveNext())
    {
      currentPoint = this._sequence.Current;
      this.pathLength += Vector3.Distance(previousPoint, currentPoint);
      previousPoint = currentPoint;
    }
  }

  public void MoveObjectAlongPath(Transform objectTrans, float distance, bool shouldWrap = false)
  {
    if (this.runtimeObjectPath == null)
    {
      // With a single node the object is pinned to that node's position, written only when it
      // differs.
      if (this.UseLocalSpace && objectTrans.localPosition != this.staticCameraPos)
        objectTrans.localPosition = this.staticCameraPos;
      else if (!this.UseLocalSpace && objectTrans.position != this.staticCameraPos)
        objectTrans.position = this.staticCameraPos;
    }
    else
    {
      // Rewinds the shared enumerator; the first point is consumed here, so the loop below
      // considers only the second point onward.
      this._sequence.Reset();
      this._sequence.MoveNext();
      Vector3 firstPoint = this._sequence.Current;
      LocalPlayer player = GameObjectSingleton<ApplicationController>.Instance.Player;
      if ((UnityEngine.Object) player == (UnityEngine.Object) null)
        return;
      Vector3 position = player.transform.position;
      // Zero serves as "no candidate yet", so the first point examined is always taken before
      // closer points replace it.
      float closestSqrDistance = 0.0f;
      Vector3 closestPoint = Vector3.zero;
      while (this._sequence.MoveNext())
      {
        Vector3 current = this._sequence.Current;
        float sqrMagnitude = (position - current).sqrMagnitude;
        if ((double) closestSqrDistance == 0.0)
        {
          closestSqrDistance = sqrMagnitude;
          closestPoint = current;
        }
        if ((double) closestSqrDistance > (double) sqrMagnitude)
        {
          closestSqrDistance = sqrMagnitude;
          closestPoint = current;
        }
      }
      // A result of exactly Vector3.zero counts as no match and leaves the object where it is.
      if (!(closestPoint != Vector3.zero))
        return;
      if (this.UseLocalSpace)
        objectTrans.localPosition = closestPoint;
      else
        objectTrans.position = closestPoint;
    }
  }

  public void MoveToClosestPosition(Transform cameraTrans)
  {
    Vector3 closestPoint = Vector3.zero;
    float closestDistance = float.MaxValue;
    float closestPathPos = 0.0f;
    // Requires a built path; travelled distance starts at zero because the first point is measured
    // against itself.
    Vector3 previousPoint = this.runtimeObjectPath.First<Vector3>();
    Vector3 cameraPos = this.UseLocalSpace ? cameraTrans.localPosition : cameraTrans.position;
    float travelled = 0.0f;
    foreach (Vector3 point in this.runtimeObjectPath)
    {
      float distanceToCamera = Vector3.Distance(point, cameraPos);
      travelled += Vector3.Distance(point, previousPoint);
      if ((double) distanceToCamera < (double) closestDistance)
      {
        closestPoint = point;
        closestDistance = distanceToCamera;
        closestPathPos = travelled;
      }
      previousPoint = point;
    }
    if (this.UseLocalSpace)
      cameraTrans.localPosition = closestPoint;
    else
      cameraTrans.position = closestPoint;
    // Stores the path distance from the start to the chosen point, e.g. choosing the third point
    // of the example path above gives 18.
    this.curPathPos = closestPathPos;
  }

  private void OnDrawGizmos()
  {
    // Gizmos always use world positions, whatever UseLocalSpace says.
    foreach (var objectPathNode in this.ObjectPathNodes)
      Gizmos.DrawSphere(objectPathNode.position, 0.25f);
    if (this.ObjectPathNodes.Length < 2)
      return;
    IEnumerator enumerator = Interpolate.NewCatmullRom(((IEnumerable<Transform>) this.ObjectPathNodes).Select<Transform, Vector3>((Func<Transform, Vector3>) (node => node.position)).ToArray<Vector3>(), this.PathSmoothness, false).GetEnumerator();
    Vector3 position = this.ObjectPathNodes[0].position;
    Vector3 start = position;
    // The first spline point is skipped and drawing starts from the first node; the loop stops
    // early if the spline returns to that node's position.
    enumerator.MoveNext();
    while (enumerator.MoveNext())
    {
      Vector3 end = (Vector3) enumerator.Current;
      Gizmos.DrawSphere(end, 0.1f);
      Gizmos.DrawLine(start, end);
      start = end;
      if (start == position)
        break;
    }
  }
}

/*
 * Draws edge-of-screen arrows pointing toward other living players who are off screen. Each frame
 * Update passes every such mobile, plus the camera yaw, to DoUpdateArrow and collects the names it
 * expects. DoUpdateArrow finds or creates the child named "Arrow"+ObjectId, places it on the
 * screen edge, or destroys it once the mobile is visible. Update then destroys any child whose
 * name was not collected. The shared naming scheme ties lookup, creation and cleanup together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using CoreUtil;

public class TrackingPanel : MonoBehaviour
{
	public GameObject TrackingArrow;

	/// <summary>
	/// Only single values are ever assigned; None means the mobile is on screen and needs no arrow.
	/// </summary>
	[Flags]
	private enum ArrowDirections
	{
		None = 0,
		Top = 1,
		Right = 2,
		Bottom = 4,
		Left = 8
	}

	public void DoUpdateArrow(MobileInstance _mobileObj, float _cameraRot)
	{
		Transform curArrowTrans = transform.Find("Arrow"+_mobileObj.ObjectId);
		GameObject curArrow = curArrowTrans != null ? curArrowTrans.gameObject : null;

		ArrowDirections arrowDir = ArrowDirections.None;
		float arrowRotation = 0;
		Vector3 arrowPos = Vector2.zero;

		if(_mobileObj.IsOffScreen())
		{
			CoreUtil.ShardEngineMath.Vec3 pPos = UnityUtil.CreateFromVector3(ApplicationController.Instance.Player.transform.position);
			CoreUtil.ShardEngineMath.Vec3 mPos = UnityUtil.CreateFromVector3(_mobileObj.transform.position);
			// Bearing relative to camera yaw; C# % keeps the sign of the dividend, so negative
			// results are wrapped into 0..360.
			float yAngle = (pPos.YAngleTo(mPos) - _cameraRot) % 360.0f;
			if (yAngle < 0.0f)
				yAngle += 360.0f;

			// Each side covers 90 degrees. Example: yAngle 100 gives Right, dist =
			// tan(10°)·width/2 ≈ 0.18·width/2, so the arrow sits that far below the vertical
			// centre of the right edge.
			if (yAngle >= 45 && yAngle < 135 )
			{
				arrowDir = ArrowDirections.Right;
				arrowRotation = -1.0f*yAngle;
				float dist = Mathf.Tan( (yAngle - 90.0f)*Mathf.Deg2Rad) * (Screen.width / 2.0f );
				arrowPos = new Vector3( Screen.width, -(Screen.height/2.0f + dist ) , 0.0f );
			}
			else if (yAngle >= 135 && yAngle < 225 )
			{
				arrowDir = ArrowDirections.Bottom;
				arrowRotation = -1.0f*yAngle;
				float dist = Mathf.Tan( (yAngle - 180.0f)*Mathf.Deg2Rad) * (Screen.height / 2.0f );
				arrowPos = new Vector3( Screen.width/2.0f - dist, -Screen.height , 0.0f );
			}
			else if (yAngle >= 225 && yAngle < 315 )
			{
				arrowDir = ArrowDirections.Left;
				arrowRotation = -1.0f*yAngle;
				float dist = Mathf.Tan( (yAngle - 270.0f)*Mathf.Deg2Rad) * ( Screen.width / 2.0f );
				arrowPos = new Vector3( 0.0f, -(Screen.height/2.0f - dist ) , 0.0f );
			}
			else
			{
				// Covers 315..360 and 0..45 degrees.
				arrowDir = ArrowDirections.Top;
				arrowRotation = -1.0f*yAngle;
				float dist = Mathf.Tan( (yAngle)*Mathf.Deg2Rad) * (Screen.height / 2.0f );
				arrowPos = new Vector3( Screen.width/2.0f + dist, 0.0f , 0.0f );
			}
		}

		if (arrowDir != ArrowDirections.None)
		{
			if (curArrow == null)
			{
				curArrow = NGUITools.AddChild(gameObject, TrackingArrow);
				curArrow.name = "Arrow" + _mobileObj.ObjectId;

				TrackingArrow trackingArrowScript = curArrow.GetComponent<TrackingArrow>();
				trackingArrowScript.OwnerId = _mobileObj.ObjectId;

			}
			// Local y is 0 at the top edge and -Screen.height at the bottom, matching the
			// positions computed above.
			curArrow.transform.localPosition = arrowPos;
			// Rotating by -yAngle about z points the arrow along the bearing.
			curArrow.transform.rotation = Quaternion.Euler(0, 0, arrowRotation );
		}
		else if (curArrow != null)
		{
			Destroy( curArrow ); 
		}
	}

	// Use this for initialization
	void Start () 
	{

	}
	
	// Update is called once per frame
	void Update () 
	{
		HashSet<string> myHash = new HashSet<string>();

		// Yaw used when there is no InputController.
		float rot = 315.0f;
		var player = InputController.Instance;
		if (player != null)
		{
			rot = player.transform.localEulerAngles.y;
		}

		foreach( MobileInstance curMob in ClientObjectManager.Instance.AllMobiles )
		{
			if( curMob.IsPlayer && !curMob.IsLocalPlayer && !curMob.IsDead)
			{
				DoUpdateArrow( curMob, rot );
				myHash.Add( "Arrow" + curMob.ObjectId );
			}
		}

		// Removes arrows for mobiles that died, left, or stopped being tracked this frame.
		foreach( Transform curGO in transform )
		{
			if( !myHash.Contains(curGO.gameObject.name))
				GameObject.Destroy( curGO.gameObject );
		}
	}
}

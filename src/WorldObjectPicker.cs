using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Picks the client object under the mouse cursor in the game world.
/// </summary>
public class WorldObjectPicker
{
	public ClientObject MouseOverObject;

	public Camera SceneCamera;

	float c_pickClearDelay = .5f;
	float c_pickClearDistance = 30;

	Vector3 pickClearPosition = Vector3.zero;
	float pickClearTime = 0;

	public void ClearMouseOverObject()
	{
		MouseOverObject = null;
	}

	/// <summary>
	/// Updates MouseOverObject field given mouse screen position.
	/// </summary>
	public void UpdateMouseOverObject(Vector3 _screenPos)
	{
		// Falls back to the main camera when no scene camera has been assigned.
		Camera cam = (SceneCamera != null ? SceneCamera : Camera.main);
		ClientObject new_mouse_over = null;

		Ray ray = cam.ScreenPointToRay(_screenPos);

		// Find closest ClientObject intersection. A simple Physics.Raycast is not enough
		// because the ray might intersect with static map geometry first, which does
		// not have a ClientObject attached.

		RaycastHit? closest_intersection = null;

		// Only colliders on the picker layer are hit, sorted nearest first, so First() is the
		// closest hit and ElementAt(1) the second closest.
		var hit_intersections = Physics.RaycastAll(ray, Mathf.Infinity, 1 << UnityUtil.PickerColliderLayer).OrderBy(h => h.distance);

		int hit_count = hit_intersections.Count();
		if ( hit_count == 1 )
		{
			closest_intersection = hit_intersections.First();
		}
		else if ( hit_count > 1 )
		{
			// Multiple hits: prefer the closest hit on the second picker layer,
			// otherwise fall back to the closest hit on the first one.
			var hit_intersections2 = Physics.RaycastAll(ray, Mathf.Infinity, 1 << UnityUtil.PickerCollider2Layer).OrderBy(h => h.distance);

			if(hit_intersections2.Any())
			{
				closest_intersection = hit_intersections2.First(); 
			}
			else
			{
				closest_intersection = hit_intersections.First();
			}
		}

		if (closest_intersection.HasValue)
		{
			Transform mouse_over_root = closest_intersection.Value.transform.root;
			// The player's own carry collider must never become the picked object, so its root is
			// skipped.
			if (mouse_over_root == ClientObjectManager.Instance.CarrySlot)
			{
				// Closest object is our avatar carry collider.
				mouse_over_root = null;

				if (hit_count > 1)
				{
					// Raycasting reported our own avatar as the closest intersection.
					// Use our second closest intersection as our real closest intersection.
					closest_intersection = hit_intersections.ElementAt<RaycastHit>(1);

					if (closest_intersection.HasValue)
					{
						mouse_over_root = closest_intersection.Value.transform.root;
					}
				}
			}

			if (mouse_over_root != null)
			{
				// A hit with no ClientObject above it in the hierarchy yields null and counts as
				// nothing picked.
				new_mouse_over = closest_intersection.Value.transform.gameObject.GetComponentInParent<ClientObject>();
			}
		}

		if (MouseOverObject != null && new_mouse_over == null)
		{
			// Objects that are not Mobile are cleared immediately; Mobile objects get a grace period.
			if (!(MouseOverObject is Mobile))
			{
				MouseOverObject = null;
				return;
			}

			// Clear once the grace period has expired. Using a
			// grace period effectively gives a predictive cursor for targets.
			if (Time.time >= pickClearTime)
			{
				MouseOverObject = null;
				return;
			}

			// Also clear early once the cursor has moved far enough from
			// where the target was last picked.
			if(Vector3.Distance(pickClearPosition, _screenPos) > c_pickClearDistance)
			{
				MouseOverObject = null;
				return;
			}
		}
		else
		{
			MouseOverObject = new_mouse_over;
			// Every frame with a hit restarts the grace window, so a lost Mobile is kept for up to
			// 0.5 seconds, or until the cursor moves more than 30 pixels from this position.
			pickClearTime = Time.time + c_pickClearDelay;
			pickClearPosition = _screenPos;
		}
	}
}

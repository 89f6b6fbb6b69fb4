/*
 * Weighs a point by its horizontal distance from this object, using the radius of a sphere
 * collider on the same object as the zone boundary.
 */
using UnityEngine;

public class EffectZone : MonoBehaviour 
{
	public float TransitionSize = 10f;

	private SphereCollider zoneCollider;

	//==============================================================================================================================
	//	PROPERTIES
	//==============================================================================================================================

	public float Radius
	{
		get
		{
		    // The radius is 0 until Start has cached the collider, and also when the object's
		    // collider is not a SphereCollider, so such a zone gives zero weight everywhere.
		    if (zoneCollider != null)
		    {
		        return zoneCollider.radius;
		    }

		    return 0f;
		}
	}

    //==============================================================================================================================
    //	METHODS
    //==============================================================================================================================

    /*
	 *  Used to get the weight of the effect at this position. Returns 0 if it is not affected by the zone
	 */
    public float GetZoneWeight(Vector3 _gameCenter)
    {
        if (Radius > 0)
        {
            // Only x and z are compared, so a point above or below the zone still counts as
            // inside.
            float distance = Vector2.Distance(new Vector2(transform.position.x, transform.position.z), new Vector2(_gameCenter.x, _gameCenter.z));
            if (distance <= Radius)
            {
                float transitionStart = Radius - TransitionSize;
                if (distance < transitionStart)
                {
                    return 1f;
                }

                // The weight falls off linearly across the outer band: with Radius 50 and
                // TransitionSize 10, distance 45 gives 1 - 5/10 = 0.5, and distance 50 gives 0.
                return 1f - ((distance - transitionStart) / TransitionSize);
            }
        }

        return 0f;
    }

    //==============================================================================================================================
    //	MONOBEHAVIOR METHODS
    //==============================================================================================================================

    protected virtual void Start()
	{
		zoneCollider = gameObject.GetComponent<Collider>() as SphereCollider;
	}


}

/*
 * Finds the capsule colliders on this object and its children on the first read of Colliders and
 * caches them for later reads.
 */
using UnityEngine;

public class PlayerClothCollider : MonoBehaviour
{
    private CapsuleCollider[] _colliders;
    public  CapsuleCollider[] Colliders 
    {
		get 
        {
			if(_colliders == null)
			{
				_colliders = GetComponentsInChildren<CapsuleCollider>();
			}
			return _colliders;
        }
    }
}

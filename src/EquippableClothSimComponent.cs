/*
 * Hands a set of capsule colliders to the serialized Cloth component, replacing its previous ones.
 */
using UnityEngine;

public class EquippableClothSimComponent : MonoBehaviour
{
    [SerializeField]
    private Cloth clothSim = null;
    public void SetColliders(CapsuleCollider[] colliders)
    {
        clothSim.capsuleColliders = colliders;
    }
}

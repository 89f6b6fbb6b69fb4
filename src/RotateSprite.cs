/*
 * Spins this object about its Z axis at RotationSpeed degrees per second.
 */
using UnityEngine;

public class RotateSprite : MonoBehaviour
{
    public float RotationSpeed = 200;
    void Update()
    {
        transform.Rotate(Vector3.forward * RotationSpeed * Time.deltaTime);
    }
}

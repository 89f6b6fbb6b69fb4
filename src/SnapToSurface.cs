/*
 * Keeps this object on the static surface. Each frame it sits at the parent's x and z plus its
 * starting local offset, with y from GetStaticSurfaceY.
 */
using UnityEngine;
using Shards;

public class SnapToSurface : MonoBehaviour
{
    private Vector3 localPos;
    void Start()
    {
        localPos = transform.localPosition;
        Update();
    }

    void Update()
    {
        float yPos = UnityUtil.GetStaticSurfaceY(transform.position);
        transform.position = new Vector3(transform.parent.position.x + localPos.x, yPos, transform.parent.position.z + localPos.z);
    }
}

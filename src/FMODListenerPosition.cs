/*
 * Each frame, this object is moved onto the horizontal line between its root transform and its
 * parent transform, and takes the parent's height.
 */
using UnityEngine;

public class FMODListenerPosition: MonoBehaviour
{
    public int distanceFromCamera = 2;

    void Update()
    {
        Vector3 playerTransformPosition = gameObject.transform.root.position;
        Vector3 cameraPosition = gameObject.transform.parent.position;

        // With distanceFromCamera 2, root x 10 and parent x 0, the offset is 5 and the result x is
        // 5, halfway between. A larger value keeps the point closer to the root.
        float xCameraOffset = (playerTransformPosition.x - cameraPosition.x) / distanceFromCamera;
        float zCameraOffset = (playerTransformPosition.z - cameraPosition.z) / distanceFromCamera;

        float xPosition = playerTransformPosition.x - xCameraOffset;
        float zPosition = playerTransformPosition.z - zCameraOffset;

        gameObject.transform.position = new Vector3(xPosition, cameraPosition.y, zPosition);
    }
}

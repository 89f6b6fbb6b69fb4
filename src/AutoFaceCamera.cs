using UnityEngine;

// sets forward vector equal to current camera forward vector, Y component zeroed out
public class AutoFaceCamera : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

        var forward = Camera.main.transform.forward;
        // Zeroing y keeps the object upright. A camera looking straight down leaves a zero vector,
        // which gives no usable facing.
        forward.y = 0;

        transform.rotation = Quaternion.LookRotation(forward);
	}
}

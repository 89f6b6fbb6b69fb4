using UnityEngine;

public class ForceFlat : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Overrides any other rotation every frame, keeping the object aligned with its parent.
        gameObject.transform.localRotation = Quaternion.Euler(0, 0, 0);
    }
}

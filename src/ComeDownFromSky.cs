/*
 * Lowers the parent object 1000 units in Start, then raises it each frame by half of the remaining
 * height, and finally snaps it to the saved start position.
 */
using UnityEngine;

public class ComeDownFromSky : MonoBehaviour
{
    private double heightToReduce = 1000;
    private Vector3 oldPosition;

    // Start is called before the first frame update
    void Start()
    {
        // The untouched position is saved first, so the final snap restores it exactly despite the
        // small gap the halving leaves.
        oldPosition = gameObject.transform.parent.position;
        gameObject.transform.parent.transform.position -= new Vector3(0, (float)heightToReduce, 0);
    }

    // Update is called once per frame
    void Update()
    {
        if (heightToReduce > 0.1)
        {
            // The steps go 500, 250, 125 and so on; after 14 frames the remainder is about 0.061,
            // which ends the loop.
            heightToReduce /= 2;
            Debug.Log("heightToReduce is " + heightToReduce);
            Debug.Log("position is " + gameObject.transform.parent.transform.position);
            gameObject.transform.parent.transform.position += new Vector3(0, (float)heightToReduce, 0);
        }
        else
        {
            // This runs every frame once the descent ends, pinning the parent in place.
            gameObject.transform.parent.position = oldPosition;
        }
    }
}

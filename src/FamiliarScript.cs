using UnityEngine;

public class FamiliarScript : MonoBehaviour
{
    public GameObject lerpTarget;
    public GameObject mesh;
    public Animator mecanim;
    public bool moving;
    public string[] fidgetStates;
    public float fidgetChance = 0.3f;
    public int fidgetMinimumFrequency = 5;
    public float FamiliarSpeed = 0.1f;
    public float MinFollowDistance = 1;

    // Stored for a minimum fidget frequency
    private float lastIdleTime;

    //Called on initialization, detaches the mesh,
    //grab mecanim animator component for speed updates
    void Start()
    {
        mesh.transform.parent = null;                  // Detach the mesh so it moves independently.
        mecanim = mesh.transform.GetComponent<Animator>();       // Mesh mecanim
        lastIdleTime = Time.time;
    }

    //called once per frame, move the mesh towards the target when one is set
    void Update()
    {
        if (lerpTarget != null && mesh != null)                  // If you have some mesh to move and a target.
        {
            Vector3 diff = lerpTarget.transform.position - mesh.transform.position;      // Offset to target
            // Distance of the offset from zero is the distance to the target.
            if (Vector3.Distance(diff, Vector3.zero) > MinFollowDistance)
            {
                // Each frame covers FamiliarSpeed/100 of the remaining gap, so speed depends on
                // frame rate: with 0.1 and a 10 unit gap, the step is 0.01.
                mesh.transform.position += diff * FamiliarSpeed / 100;
                if (!moving)
                {
                    moving = true;
                }
            }
            else if (moving)
            {
                moving = false;
            }
            mesh.transform.LookAt(lerpTarget.transform.position);
            // Speed is set to the same per-frame step, even when inside MinFollowDistance where no
            // move happens.
            mecanim.SetFloat("Speed", (diff * FamiliarSpeed / 100).magnitude);
        }

        // Play a random idle animation when stationary.
        if (!moving && fidgetStates != null && fidgetStates.Length > 0)
        {
            // At most one roll per fidgetMinimumFrequency seconds, and the timer resets even when
            // nothing plays; with 5 and 0.3, a fidget comes roughly every 17 seconds.
            if (Time.time - lastIdleTime > fidgetMinimumFrequency)
            {
                if (Random.value <= fidgetChance)
                {
                    // Select and play a new fidget
                    int randInt = Random.Range(0, fidgetStates.Length);
                    mecanim.Play(fidgetStates[randInt]);
                }

                lastIdleTime = Time.time;
            }
        }
    }

    void OnDestroy()
    {
        if (mesh != null)
        {
            // The detached mesh is no longer a child, so it has to be destroyed here or it
            // outlives the familiar.
            Destroy(mesh);
        }
    }
}

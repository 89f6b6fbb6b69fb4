/*
 * Pre-runs the particle system for one second on start, then each late update pulls every live
 * particle toward the system's local origin by adjusting its velocity, so the particles circle
 * that point.
 */
using UnityEngine;

public class ParticleBugs : MonoBehaviour
{
    float c_BugRotationTime = 500;
    private ParticleSystem.Particle[] bugs;

    // Start is called before the first frame update
    void Start()
    {
        ParticleSystem ps = this.GetComponent<ParticleSystem>();
        ps.Simulate(1.0f);
    }

    // Update is called once per frame
    private void LateUpdate()
    {
        // Rotate the bugs
        ParticleSystem ps = this.GetComponent<ParticleSystem>();
        // Positions must be local so that the origin the pull aims at is the emitter itself.
        ps.simulationSpace = ParticleSystemSimulationSpace.Local;
        // The buffer is only reallocated when it is missing or smaller than the particle cap, so
        // it is reused across frames.
        if (bugs == null || bugs.Length < ps.main.maxParticles)
        {
            bugs = new ParticleSystem.Particle[ps.main.maxParticles];
        }
        int numberOfBugs = ps.GetParticles(bugs);
        Debug.Log("Number of bugs is " + numberOfBugs, this.gameObject);
        for (int b = 0; b < numberOfBugs; b++)
        {
            // Each frame a particle's velocity loses its position divided by 250 on each axis. For
            // example, a particle at x = 50 loses 0.2 of x velocity per frame.
            float new_velx = bugs[b].velocity.x - (bugs[b].position.x / (c_BugRotationTime / 2));
            float new_vely = bugs[b].velocity.y - (bugs[b].position.y / (c_BugRotationTime / 2));
            float new_velz = bugs[b].velocity.z - (bugs[b].position.z / (c_BugRotationTime / 2));
            bugs[b].velocity = new Vector3(new_velx, new_vely, new_velz);
        }
        // Only the first numberOfBugs entries are written back.
        ps.SetParticles(bugs, numberOfBugs);
    }
}

/*
 * Keeps this object's reflection probe mirrored below the local player each frame and exposes it
 * through a static instance for toggling.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ReflectionProbeManager : MonoBehaviour
{
    ReflectionProbe probe;
    public float yOffset = 0;
    public static ReflectionProbeManager instance;

    public void Start()
    {
        instance = this;
        probe = GetComponent<ReflectionProbe>();
    }

    public void setReflectionProbeEnabledState(bool state)
    {
        probe.enabled = state;
    }

    private void Update()
    {
        LocalPlayer fp = ApplicationController.Instance.Player;
        //just stay under the player
        if (fp != null)
        {
            Vector3 parentPos = fp.transform.position;
            // Player height reflected across zero plus yOffset: at y 10 with yOffset 2 the probe
            // sits at -8.
            transform.position = new Vector3(parentPos.x,
                (parentPos.y * -1) + yOffset,
                parentPos.z);
        }
    }
}

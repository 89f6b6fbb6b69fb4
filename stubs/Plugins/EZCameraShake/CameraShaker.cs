// Stand-in for EZ Camera Shake's CameraShaker: keeps the default influences set on it; the files start no shakes through it.
using UnityEngine;

namespace EZCameraShake
{
    public class CameraShaker : MonoBehaviour
    {
        public Vector3 DefaultPosInfluence = new Vector3(0.15f, 0.15f, 0.15f);
        public Vector3 DefaultRotInfluence = new Vector3(1f, 1f, 1f);
    }
}

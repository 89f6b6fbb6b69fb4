// Stand-in for Pigeon Coop Toolkit's trail renderers (SmoothTrail, SmokeTrail): keep whether they emit; draw nothing.
using UnityEngine;

namespace PigeonCoopToolkit.Effects.Trails
{
    public abstract class TrailRenderer_Base : MonoBehaviour
    {
        public bool Emit = true;
    }

    public class SmoothTrail : TrailRenderer_Base
    {
    }

    public class SmokeTrail : TrailRenderer_Base
    {
    }
}

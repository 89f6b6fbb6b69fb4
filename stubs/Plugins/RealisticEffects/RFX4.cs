// Stand-in for Realistic Effects 4's shader animation scripts (RFX4_ShaderFloatCurve, RFX4_ShaderColorGradient): keep their time multipliers; animate nothing.
using UnityEngine;

public class RFX4_ShaderFloatCurve : MonoBehaviour
{
    public float GraphTimeMultiplier = 1f;
}

public class RFX4_ShaderColorGradient : MonoBehaviour
{
    public float TimeMultiplier = 1f;
}

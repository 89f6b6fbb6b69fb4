// Stand-in for the Realistic Effects pack scripts (EffectSettings, FadeInOutShaderColor, LineRendererFadeInOut): keep the settings given; move and fade nothing.
using UnityEngine;

public class EffectSettings : MonoBehaviour
{
    public GameObject Target;
    public GameObject Source;
    public bool IsHomingMove;
    public float MoveSpeed = 1f;
    public float DestroyTimeDelay = 10f;
}

public class FadeInOutShaderColor : MonoBehaviour
{
    public float FadeInSpeed;
    public float FadeOutSpeed;
    public float FadeOutDelay;
}

public class LineRendererFadeInOut : MonoBehaviour
{
    public float FadeInSpeed;
    public float FadeOutSpeed;
    public float FadeOutDelay;

    public void Init()
    {
    }
}

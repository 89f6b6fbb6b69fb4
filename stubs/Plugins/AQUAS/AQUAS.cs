// Stand-in for the AQUAS water package's camera and reflection components (SetRelectionsEnabled is spelled as the files call it): keep state; render nothing.
using UnityEngine;

public class AQUAS_Camera : MonoBehaviour
{
}

public class AQUAS_Reflection : MonoBehaviour
{
    public static bool ReflectionsEnabled { get; private set; } = true;

    public static void SetRelectionsEnabled(bool enabled)
    {
        ReflectionsEnabled = enabled;
    }
}

using UnityEngine;

/// <summary>
/// Static surface mono. Added to cloned surfaces with a dynamic surface type.
/// </summary>
public class StaticSurface : MonoBehaviour
{
    /// <summary>
    /// Holds the surface type carried over from the dynamic surface.
    /// </summary>
    public string       SurfaceType;
}

using UnityEngine;

/// <summary>
/// Holds the list of custom maps as set on the component.
/// </summary>
public class CustomMapLibrary : MonoBehaviour
{
  public MapInfo[] MapLibrary;
}

/*
 * Appends these maps to the game UI's map library, treating a null library as empty.
 */
using UnityEngine;

public class CustomMapLibrary : MonoBehaviour
{
  public MapInfo[] MapLibrary;

  public void Apply()
  {
    GameUI gameUI = GameObjectSingleton<ApplicationController>.Instance.GameUI;
    gameUI.MapLibrary = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(gameUI.MapLibrary ?? new MapInfo[0], MapLibrary));
  }
}

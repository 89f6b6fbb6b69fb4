using UnityEngine;

/// <summary>
/// Component for map data terrain registration.
/// </summary>
public class MapDataTerrain : MonoBehaviour
{

    /// <summary>
    /// Invoked on the frame when the script is enabled just before any of the
    /// Update methods is called the first time.
    /// </summary>
    void Start()
    {
        // Assumes MapData already exists at Start; the collider and terrain are added even if
        // either component is absent.
        MapData.Instance.TerrainColliders.Add(GetComponent<TerrainCollider>());
        MapData.Instance.Terrains.Add(GetComponent<Terrain>());

        ClientObjectManager.Instance.OnTerrainLoaded(this);
    }

    /// <summary>
    /// This function is called when the MonoBehaviour will be destroyed.
    /// </summary>
    void OnDestroy()
    {
        // MapData may already be destroyed during teardown, so its absence is tolerated here.
        if (MapData.Instance != null)
        {
            MapData.Instance.TerrainColliders.Remove(GetComponent<TerrainCollider>());
            MapData.Instance.Terrains.Remove(GetComponent<Terrain>());
        }
    }
}

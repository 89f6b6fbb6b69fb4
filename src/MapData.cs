using System.Collections.Generic;
using UnityEngine;

// Per-map data: the map's extent in server units, where the server's origin sits in the scene,
// the baked collision and permanent object data, and the terrains loaded so far.
public class MapData : GameObjectSingleton<MapData>
{
    public Vector2 MapExtents;
    public Vector3 OriginOffset;
    public TextAsset StaticCollisionData;
    public TextAsset PermanentObjectsData;

    [HideInInspector]
    public List<Terrain> Terrains = new List<Terrain>();
    [HideInInspector]
    public List<TerrainCollider> TerrainColliders = new List<TerrainCollider>();

    private void Awake()
    {
        Instance = this;
    }
}

// Stand-in for World Streamer's Streamer and SceneCollection, with the client's additions (OnSceneUnloaded, IsLoading, IsLoaded): streams no scenes.
using System;
using UnityEngine;

public class Streamer : MonoBehaviour
{
    public static bool IsLoaded = true;

    public bool streamerActive = true;
    public Transform player;
    public bool IsLoading;
    public Action<SceneCollection, int, int, int> OnSceneUnloaded;
}

public class SceneCollection : MonoBehaviour
{
    public int xSize = 10;
    public int zSize = 10;
}

// Stand-in for ClockStone Audio Toolkit's AudioObject and ObjectPoolController: no sound plays; a pooled destroy is a plain destroy.
using UnityEngine;

public class AudioItem
{
    public string Name;
}

public class AudioObject : MonoBehaviour
{
    public AudioItem audioItem { get; set; }
}

public static class ObjectPoolController
{
    public static void Destroy(GameObject obj)
    {
        Object.Destroy(obj);
    }
}

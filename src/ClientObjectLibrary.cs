using UnityEngine;

// Carried by a client-object mod bundle: its prefabs, indexed by client id.
public class ClientObjectLibrary : MonoBehaviour
{
    public GameObject[] ClientIdPrefabs;
}

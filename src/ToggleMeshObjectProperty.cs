/*
 * Shows or hides a set of GameObjects from a boolean object property named by propertyName. The
 * DynamicObject's value is read at Start, and later change notifications are followed.
 */
using UnityEngine;

public class ToggleMeshObjectProperty : MonoBehaviour
{
    public string           propertyName;
    public GameObject[]     Meshes;

    void Start()
    {
        DynamicObject dynObject = GetComponent<DynamicObject>();
        if(dynObject)
        {
            bool isActive   = dynObject.GetObjectProperty<bool>(propertyName);
            Toggle(isActive);
        }
    }

    void NotifyObjectPropertyChanged(System.Object[] args)
    {
        string key          = (string)args[0];
        // The value is cast to bool before the key is compared, so every notification reaching
        // this component must carry a bool.
        bool value          = (bool)args[1];

        if(key == propertyName)
        {
            Toggle(value);
        }
    }

    void Toggle(bool isActive)
    {
        foreach(GameObject obj in Meshes)
        {
            obj.SetActive(isActive);
        }
    }
}

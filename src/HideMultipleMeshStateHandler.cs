/*
 * Activates (index 0) or deactivates (index 1) every object in HideMesh, logging an error for each
 * null slot, and for an owning ClientObject with a nonzero PermanentId switches its collision on
 * or off to match. Any other index changes nothing visible but is still stored as stateIndex.
 */
using UnityEngine;

public class HideMultipleMeshStateHandler : MonoBehaviour, IStateHandler
{
    public GameObject[] HideMesh; //Objects To hide

    /// <summary>
    /// Defaults to 0, so the objects are treated as shown at start and an initial
    /// UpdateVisualState(0) has no effect.
    /// </summary>
    private int stateIndex;

    private void SetVisualState(int _stateIndex)
    {
        if (_stateIndex != stateIndex)
        {
            // The parent lookup runs only when the index actually changes.
            ClientObject ownerClientObject = gameObject.GetComponentInParent<ClientObject>();
            bool isPermanentClientObject = ownerClientObject != null && ownerClientObject.PermanentId != 0;
            switch (_stateIndex)
            {
                case 0:
                    for (int i = 0; i < HideMesh.Length; ++i)
                    {
                        if (HideMesh[i] != null)
                        {
                            HideMesh[i].SetActive(true);
                        }
                        else
                        {
                            // Null slots are reported and skipped so the remaining objects still
                            // change.
                            Debug.LogError("Invalid HideMesh on object " + gameObject.name);
                    }
                    }
                    if (isPermanentClientObject)
                    {
                        ownerClientObject.SetCollisionEnabled(true);
                    }
                    break;
                case 1:
                    for (int i = 0; i < HideMesh.Length; ++i)
                    {
                        if (HideMesh[i] != null)
                        {
                            HideMesh[i].SetActive(false);
                        }
                        else
                        {
                            Debug.LogError("Invalid HideMesh on object " + gameObject.name);
                        }
                    }
                    if (isPermanentClientObject)
                    {
                        ownerClientObject.SetCollisionEnabled(false);
                    }
                    break;
            }
            stateIndex = _stateIndex;
        }
    }

    public void UpdateVisualState(int _stateIndex)
    {
        SetVisualState(_stateIndex);
    }
}

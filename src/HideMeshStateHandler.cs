/*
 * Toggles one mesh object through IStateHandler indices: 0 shows it, 1 hides it, and other values
 * are only recorded. For an owning ClientObject with a nonzero PermanentId it also adds or clears
 * that object's collision entries in the ClientObjectManager singleton.
 */
using UnityEngine;

public class HideMeshStateHandler : MonoBehaviour, IStateHandler
{
    public GameObject HideMesh;
    private int stateIndex;

    private void SetVisualState(int _stateIndex)
    {
        ClientObject ownerClientObject = gameObject.GetComponentInParent<ClientObject>();
        bool isPermanentClientObject = ownerClientObject != null && ownerClientObject.PermanentId != 0;
        // A repeated index does nothing; because stateIndex starts at 0, a first call with 0 is
        // skipped too.
        if (_stateIndex != stateIndex)
        {
            switch (_stateIndex)
            {
                case 0:
                    HideMesh.SetActive(true);
                    if(isPermanentClientObject)
                    {
                        ClientObjectManager.Instance.AddPermanentObjectCollisionEntries(ownerClientObject);
                    }
                    break;
                case 1:
                    HideMesh.SetActive(false);
                    if (isPermanentClientObject)
                    {
                        ClientObjectManager.Instance.ClearCollisionEntriesForPermanentObject(ownerClientObject);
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

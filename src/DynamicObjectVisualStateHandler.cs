/*
 * Shows one group of configured objects chosen by a string "VisualState" property. On the first
 * Update after each enable it reads that property from a DynamicObject on the same GameObject, and
 * later NotifyObjectPropertyChanged messages for that property switch it. ChangeState activates
 * each entry whose Key matches and deactivates the rest, falling back to the first entry when the
 * state is null, empty or unmatched.
 */
using UnityEngine;

public class DynamicObjectVisualStateHandler : MonoBehaviour
{
    [System.Serializable]
    public class VisualState
    {
        public string Key;

        public GameObject GameObject;
    }

    public VisualState[] VisualStates;

    /// <summary>
    /// Fallback entry, the first element of VisualStates, captured in Start.
    /// </summary>
    private VisualState DefaultVisualState;

    private bool isFirstFrame = true;

    private void Start()
    {
        DefaultVisualState = VisualStates[0];
    }

    private void OnEnable()
    {
        // Re-arms Initialize so the state is re-read after every re-enable.
        isFirstFrame = true;
    }

    private void Update()
    {
        if (isFirstFrame)
        {
            Initialize();
        }
    }

    private void Initialize()
    {
        DynamicObject dynamicObject;
        if (TryGetComponent(out dynamicObject))
        {
            string state = dynamicObject.GetObjectProperty<string>("VisualState");
            ChangeState(state);
        }

        // Cleared even without a DynamicObject, so the lookup is not retried each frame.
        isFirstFrame = false;
    }

    private void NotifyObjectPropertyChanged(object[] args)
    {
        string propName = (string)args[0];
        if (propName == "VisualState")
        {
            string newState = (string)args[1];
            ChangeState(newState);
        }
    }

    private void ChangeState(string newState)
    {
        if (!string.IsNullOrEmpty(newState))
        {
            bool newStateWasAdded = false;
            for(int i = 0; i < VisualStates.Length; i++)
            {
                VisualState visualState = VisualStates[i];
                // Example: state "Open" with keys "Closed" and "Open" activates only the second
                // object; entries sharing a key all activate.
                if (newState == visualState.Key)
                {
                    newStateWasAdded = true;
                    visualState.GameObject.SetActive(true);
                }
                else
                {
                    visualState.GameObject.SetActive(false);
                }
            }

            if (newStateWasAdded)
            {
                return;
            }
        }

        // For a null or empty state the other entries are switched off as well; only the
        // default is switched on.
        foreach (VisualState visualState in VisualStates)
        {
            visualState.GameObject.SetActive(false);
        }
        DefaultVisualState.GameObject.SetActive(true);
    }
}

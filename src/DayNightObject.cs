using UnityEngine;

// Something shown only by day or only by night (lamps, night creatures' props...). The cycle
// switches its children; the holder itself stays active so it stays registered.
public class DayNightObject : MonoBehaviour
{
    public bool VisibleAtDay = false;
    public bool VisibleAtNight = true;

    private void Start()
    {
        if (DayNightCycle.Instance != null)
        {
            DayNightCycle.Instance.Register(this);
        }
    }

    private void OnDestroy()
    {
        if (DayNightCycle.Instance != null)
        {
            DayNightCycle.Instance.Unregister(this);
        }
    }

    public void SetActive(bool _isActive)
    {
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(_isActive);
        }
    }
}

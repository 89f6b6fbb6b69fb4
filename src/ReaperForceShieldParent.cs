/*
 * Publishes the most recently started instance through a static Instance field.
 */
using UnityEngine;

public class ReaperForceShieldParent : MonoBehaviour
{
    public static ReaperForceShieldParent Instance;
    void Start ()
    {
        Instance = this;
    }
}

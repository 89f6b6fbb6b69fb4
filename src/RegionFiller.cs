/*
 * Runs in edit mode as well, giving every active descendant a RegionFill when enabled and removing
 * them when disabled.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RegionFiller : MonoBehaviour {
    public int childCount = 0;
    public static Color staticCol;

    void OnEnable () {
        FillRegions();
        childCount = transform.childCount;
	}

    void OnDisable() {
        RemoveFills();
    }

    void RemoveFills()
    {
        Transform[] regions = GetComponentsInChildren<Transform>();
        var region = new RegionFill();
        // Index 0 is the filler's own transform, so only descendants are touched.
        for (int i = 1; i < regions.Length; ++i)
        {
            if (regions[i].TryGetComponent<RegionFill>(out region))
            {
                // DestroyImmediate is used because plain Destroy does not work in edit mode.
                DestroyImmediate(region);
            }
        }
    }

    void FillRegions()
    {
        Transform[] regions = GetComponentsInChildren<Transform>();
        var region = new RegionFill();
        // The colour is set before any component is added, because each new RegionFill reads it
        // during its OnEnable.
        staticCol = new Color(Random.value, Random.value, Random.value, 0.5f);
        for (int i = 1; i < regions.Length; ++i)
        {
            if (!regions[i].TryGetComponent<RegionFill>(out region))
            {
                regions[i].gameObject.AddComponent<RegionFill>();
            }
        }
    }

    void OnDrawGizmos()
    {

    }
}

// Stand-in for NGUI's UIPanel, UIRoot and UIAnchor: they keep depth, clipping, scaling and side; they lay out nothing.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    public int depth;
    public float alpha = 1f;
    public Vector4 baseClipRegion = Vector4.zero;
}

public class UIRoot : MonoBehaviour
{
    public enum Scaling { Flexible, Constrained, ConstrainedOnMobiles }

    public Scaling scalingStyle = Scaling.Flexible;
    public int manualHeight = 720;
    public int minimumHeight = 320;
    public int maximumHeight = 1536;

    public float pixelSizeAdjustment
    {
        get
        {
            int h = Screen.height;
            if (h <= 0)
            {
                return 1f;
            }
            if (scalingStyle != Scaling.Flexible)
            {
                return (float)manualHeight / h;
            }
            if (h < minimumHeight)
            {
                return (float)minimumHeight / h;
            }
            return h > maximumHeight ? (float)maximumHeight / h : 1f;
        }
    }

    // As NGUI's root, scales the UI so that its height in pixels is two world units.
    private void Update()
    {
        float size = 2f / Mathf.Max(1f, Screen.height * pixelSizeAdjustment);
        transform.localScale = new Vector3(size, size, size);
    }
}

public class UIAnchor : MonoBehaviour
{
    public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }

    public Side side = Side.Center;
}

/*
 * In the editor and at runtime, draws its box collider as a coloured translucent cube.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RegionFill : MonoBehaviour {
    public int childCount = 0;
    public Color col = new Color(1, 1, 1, 0.5f);
    public BoxCollider box;
	void OnEnable () {
        // The default alpha is 0.5, so the collider is usually looked up again on each enable.
        if (!box || col.a < 1.0f)
        {
            box = GetComponent<BoxCollider>();
        }
        // All fills take the filler's shared colour, so regions created in one pass match.
        col = RegionFiller.staticCol;
	}

    // Draw a translucent cube over the region's box collider
    void OnDrawGizmos()
    {
        if (box)
        {
            // Box centre and size are local values, so the gizmo must follow the object's
            // transform.
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.color = col;
            Gizmos.DrawCube(box.center, box.size);
        }
    }
}

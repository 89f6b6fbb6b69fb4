/*
 * Builds a mesh of boxes from Points, each run of eight corners making one box in its own
 * sub-mesh. Refresh runs in Start and can be called again after Points changes; it writes 24
 * vertices per box through GetVertices and two triangles per face through GetTriangles, then
 * recomputes bounds and normals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class VisualizerCube : MonoBehaviour
{
    public Vector3[] Points;
    private bool willReset = true;

    /// <summary>
    /// Renderer.material gives this renderer its own material instance, so the color applies to
    /// this cube only.
    /// </summary>
    public Color CubeColor
    {
        get
        {
            return GetComponent<Renderer>().material.GetColor("_Color");
        }
        set
        {
            GetComponent<Renderer>().material.SetColor("_Color", value);
        }
    }

    public void DisableWillReset()
    {
        willReset = false;
    }

    void Start()
    {
        Refresh();
    }

    /// <summary>
    /// Rebuilds the mesh from Points, one sub-mesh per 8 points. Unless DisableWillReset was called, the position of the transform is reset to 0 first.
    /// </summary>
    public void Refresh()
    {
        if (willReset)
        {
            transform.position = new Vector3(0, 0, 0);
        }

        Mesh m = GetComponent<MeshFilter>().mesh;
        m.Clear();
        m.vertices = GetVertices();
        // Integer division: with 10 points there is one box and the last two points are unused.
        m.subMeshCount = Points.Length / 8;
        for (int i = 0; i < Points.Length / 8; i++)
        {
            // Box i's triangles cover its 24 vertices starting at i * 24.
            m.SetTriangles(GetTriangles(i * 8 * 3), i);
        }
        m.RecalculateBounds();
        m.RecalculateNormals();
    }

    /// <summary>
    /// Copies six faces of four corners per box; corners repeat per face so RecalculateNormals
    /// gives each face flat normals instead of averaging across shared corners. The array has
    /// Points.Length * 3 slots, matching 24 per box only when the count is a multiple of 8;
    /// leftover slots stay at zero.
    /// </summary>
    private Vector3[] GetVertices()
    {
        Vector3[] v = new Vector3[Points.Length * 3];

        for (int i = 0; i < Points.Length / 8; i++)
        {
            int index = i * 8;
            Vector3[] quads = new Vector3[] // Each quad needs all of its vertices.
            {
            //top
            Points[index + 0],   //toptopleft
            Points[index + 1],   //toptopright
            Points[index + 2],   //topbotright
            Points[index + 3],   //topbotleft
			
            //left
            Points[index + 7],    //toptopleft
            Points[index + 4],    //toptopright
            Points[index + 0],    //topbotright
            Points[index + 3],    //topbotleft

            Points[index + 4],    //toptopleft
            Points[index + 5],    //toptopright
            Points[index + 1],    //topbotright
            Points[index + 0],    //topbotleft

            Points[index + 6],    //toptopleft
            Points[index + 7],    //toptopright
            Points[index + 3],    //topbotright
            Points[index + 2],    //topbotleft
			
			//right
            Points[index + 5],    //toptopleft
            Points[index + 6],    //toptopright
            Points[index + 2],    //topbotright
            Points[index + 1],    //topbotleft

			//bottom
            Points[index + 7],    //toptopleft
            Points[index + 6],    //toptopright
            Points[index + 5],    //topbotright
            Points[index + 4],    //topbotleft
            };
            // Box i's vertices start at i * 24, the same offset Refresh passes to GetTriangles.
            quads.CopyTo(v, i * 8 * 3);
        }

        return v;
    }

    private Vector3[] GetNormals()
    {
        Vector3 up = Vector3.up;
        Vector3 down = Vector3.down;
        Vector3 forward = Vector3.forward;
        Vector3 back = Vector3.back;
        Vector3 left = Vector3.left;
        Vector3 right = Vector3.right;

        Vector3[] normals = new Vector3[]
        {
        down,
        down,
        down,
        down,

        left,
        left,
        left,
        left,

        forward,
        forward,
        forward,
        forward,

        back,
        back,
        back,
        back,

        right,
        right,
        right,
        right,

        up,
        up,
        up,
        up
        };
        return normals;
    }

    /// <summary>
    /// For each of the six faces starting at index + 4k, emits triangles (3, 1, 0) and (3, 2, 1) of
    /// that face's corners; for the second box, index 24 yields 27, 25, 24 then 27, 26, 25 for its
    /// first face.
    /// </summary>
    private int[] GetTriangles(int index)
    {
        return new int[]
        {
        index + 3, index + 1, index,
        index + 3, index + 2, index + 1, //	7 3 0 1 2 0


        (index + 3) + 4, (index + 1) + 4, index + 4,
        (index + 3) + 4, (index + 2) + 4, (index + 1) + 4, //	11 3 4 5 6 4


        (index + 3) + 8, (index + 1) + 8, index + 8,
        (index + 3) + 8, (index + 2) + 8, (index + 1) + 8, //	15 3 8 9 10 8

        (index + 3) + 12, (index + 1) + 12, index + 12,
        (index + 3) + 12, (index + 2) + 12, (index + 1) + 12, // 19 3 12 13 14 12



        (index + 3) + 16, (index + 1) + 16, index + 16,
        (index + 3) + 16, (index + 2) + 16, (index + 1) + 16, //23, 3, 16, 17, 18, 16


        (index + 3) + 20, (index + 1) + 20, index + 20,
        (index + 3) + 20, (index + 2) + 20, (index + 1) + 20 //27, 3, 20, 21, 22, 20
        };
    }
}

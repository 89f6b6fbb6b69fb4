// Stand-in for the Unify wiki's Interpolate: Catmull-Rom paths through the given nodes.
using System.Collections.Generic;
using UnityEngine;

public static class Interpolate
{
    public static IEnumerable<Vector3> NewCatmullRom(Vector3[] nodes, int slices, bool loop)
    {
        if (nodes.Length < 2)
        {
            yield break;
        }
        yield return nodes[0];
        int last = nodes.Length - 1;
        int segments = loop ? nodes.Length : last;
        int steps = slices + 1;
        for (int segment = 0; segment < segments; segment++)
        {
            Vector3 p0 = nodes[Index(segment - 1, last, loop)];
            Vector3 p1 = nodes[segment];
            Vector3 p2 = nodes[Index(segment + 1, last, loop)];
            Vector3 p3 = nodes[Index(segment + 2, last, loop)];
            for (int step = 1; step <= steps; step++)
            {
                yield return CatmullRom(p0, p1, p2, p3, (float)step / steps);
            }
        }
    }

    private static int Index(int i, int last, bool loop)
    {
        if (loop)
        {
            return ((i % (last + 1)) + last + 1) % (last + 1);
        }
        return Mathf.Clamp(i, 0, last);
    }

    private static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        float t2 = t * t;
        float t3 = t2 * t;
        return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
    }
}

using UnityEngine;

public static class TransformExtension
{
    // Depth-first search of the children (not the root itself) for the first one with the name.
    public static Transform FindChildByRecursive(this Transform _root, string _name)
    {
        foreach (Transform child in _root)
        {
            if (child.name == _name)
            {
                return child;
            }

            Transform found = FindChildByRecursive(child, _name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }
}

using UnityEngine;

public static class GameObjectExtension
{
    /// <summary>
    /// Extension form of UnityUtil.SetLayerRecursively, passing null as its third argument.
    /// </summary>
    public static void SetLayerForEntireHierarchy(this GameObject _gameObject, int _layer)
    {
        UnityUtil.SetLayerRecursively(_gameObject, _layer, null);
    }
}

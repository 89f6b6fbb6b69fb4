/*
 * Serializable record of a map's name, texture size, offset and scale.
 */
using UnityEngine;

[System.Serializable]
public class MapInfo
{
	public string MapName;
	public Vector2 MapTextureSize;
	public Vector2 MapOffset;
	public float MapScale;
}

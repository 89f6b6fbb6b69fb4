/*
 * Plain data for one map icon: sprite, location, tooltip, size and visibility flags.
 */
using UnityEngine;

public class MapIconEntry
{
	public string ButtonId;
	public string SpriteName;
	public Vector2 Location;
	public string Tooltip;
	public int Width = 24;
	public int Height = 24;
	public bool MinimapVisibility = true;
	public bool MapVisibility = true;
}

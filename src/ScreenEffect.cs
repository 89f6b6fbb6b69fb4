/*
 * Base for screen effects; holds a strength value and an empty UpdateStrength hook.
 */
using UnityEngine;

public class ScreenEffect : MonoBehaviour
{
	public double strength;

	public void UpdateStrength()
	{
	}
}

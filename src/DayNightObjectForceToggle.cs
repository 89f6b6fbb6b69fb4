/*
 * Sets every day-night object to ForceVisible as soon as the toggle wakes, and publishes itself as
 * the static instance. On destroy it clears the instance and asks DayNightCycle to update those
 * objects again.
 */
using UnityEngine;

public class DayNightObjectForceToggle : MonoBehaviour
{
	private void Awake()
	{
		DayNightObjectForceToggle.instance = this;
		this.ToggleDayNightObjects();
	}

	private void ToggleDayNightObjects()
	{
		foreach (DayNightObject dayNightObject in DayNightCycle.Instance.DayNightObjects)
		{
			dayNightObject.SetActive(this.ForceVisible);
		}
	}

	private void OnDestroy()
	{
		DayNightObjectForceToggle.instance = null;
		DayNightCycle.Instance.UpdateDayNightObjects(false);
	}

	public bool ForceVisible;

	private static DayNightObjectForceToggle instance;

	public static DayNightObjectForceToggle Instance
	{
		get
		{
			return DayNightObjectForceToggle.instance;
		}
	}
}

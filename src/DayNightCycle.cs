using System.Collections.Generic;
using UnityEngine;

// The map's time of day. The server sets the clock and the day and night lengths; the cycle runs
// the clock on, moves CurvePos (0 night, 1 day) towards the current period, switches the
// day/night objects and updates the fog around the game centre.
public class DayNightCycle : GameObjectSingleton<DayNightCycle>
{
    public double currentTimeSecs;
    public double dayDurationSecs = 2400.0;
    public double nightDurationSecs = 1200.0;
    // CurvePos change per second while day turns into night or back.
    public double sunriseTransitionSpeed = 0.05;

    public Material SkyboxMaterial;

    private readonly List<DayNightObject> dayNightObjects = new List<DayNightObject>();
    private Transform gameCenter;
    private float curvePos = 1f;
    private bool lastIsNight;
    private bool skyboxHidden;

    public float CurvePos
    {
        get { return curvePos; }
    }

    public bool IsNight
    {
        get
        {
            double cycleSecs = dayDurationSecs + nightDurationSecs;
            if (cycleSecs <= 0.0)
            {
                return false;
            }
            double timeOfCycle = currentTimeSecs % cycleSecs;
            if (timeOfCycle < 0.0)
            {
                timeOfCycle += cycleSecs;
            }
            return timeOfCycle >= dayDurationSecs;
        }
    }

    public Transform GameCenter
    {
        get { return gameCenter; }
        set { gameCenter = value; }
    }

    public IEnumerable<DayNightObject> DayNightObjects
    {
        get { return dayNightObjects; }
    }

    private void Awake()
    {
        Instance = this;
        lastIsNight = IsNight;
        curvePos = lastIsNight ? 0f : 1f;
        if (SkyboxMaterial == null)
        {
            SkyboxMaterial = RenderSettings.skybox;
        }
    }

    private void Update()
    {
        currentTimeSecs += Time.deltaTime;

        bool isNight = IsNight;
        curvePos = Mathf.MoveTowards(curvePos, isNight ? 0f : 1f, (float)sunriseTransitionSpeed * Time.deltaTime);

        if (isNight != lastIsNight)
        {
            lastIsNight = isNight;
            UpdateDayNightObjects(DayNightObjectForceToggle.Instance != null);
        }

        if (gameCenter != null && Camera.main != null)
        {
            FogZone.UpdateFog(gameCenter.position);
        }
    }

    public void Register(DayNightObject _object)
    {
        if (!dayNightObjects.Contains(_object))
        {
            dayNightObjects.Add(_object);
            _object.SetActive(IsVisible(_object, true));
        }
    }

    public void Unregister(DayNightObject _object)
    {
        dayNightObjects.Remove(_object);
    }

    // Shows each object for the current period, or as a DayNightObjectForceToggle says while one
    // is forcing them.
    public void UpdateDayNightObjects(bool _forced)
    {
        foreach (DayNightObject dayNightObject in dayNightObjects)
        {
            if (dayNightObject != null)
            {
                dayNightObject.SetActive(IsVisible(dayNightObject, _forced));
            }
        }
    }

    private bool IsVisible(DayNightObject _object, bool _forced)
    {
        if (_forced && DayNightObjectForceToggle.Instance != null)
        {
            return DayNightObjectForceToggle.Instance.ForceVisible;
        }
        return IsNight ? _object.VisibleAtNight : _object.VisibleAtDay;
    }

    public void ToggleSkybox()
    {
        skyboxHidden = !skyboxHidden;
        RenderSettings.skybox = skyboxHidden ? null : SkyboxMaterial;
    }
}

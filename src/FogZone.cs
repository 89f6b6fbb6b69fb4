/*
 * Drives the camera's global fog from a static registry of sphere zones that add and remove
 * themselves as they are enabled and disabled. Each UpdateFog call weighs every registered zone at
 * a point, picks a current and a last zone by Priority, and blends their settings into the active
 * GlobalFog by the current zone's weight. A zone's settings are either fixed or evaluated from
 * day, sunset and night curves at the day-night cycle's position. The main camera's fog values at
 * the first successful call serve as the default when no zone applies.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityStandardAssets.ImageEffects;

public class FogZone : EffectZone 
{
	/// <summary>
	/// OnEnable fills this registry and OnDisable empties it; UpdateZoneWeights walks it in
	/// registration order.
	/// </summary>
	public static List<FogZone> FogZones = new List<FogZone>();

	/// <summary>
	/// Rebuilt on every UpdateZoneWeights call, it holds only zones whose weight is above zero.
	/// </summary>
	public static List<WeightInfo> CurZoneWeights = new List<WeightInfo>();
	/// <summary>
	/// Captured once from the main camera's fog and shared by all zones; it stays null until a
	/// GlobalFog is found on the main camera.
	/// </summary>
	protected static FogSettings defaultFog = null;

	private FogSettingsCurves timeOfDayCurves;
	private FogSettings timeOfDayFogSettings;

	public FogSettings FogSettings;
	public int Priority;

	[SerializeField]
	private bool UseTimeOfDay;
	public FogSettings DayFogSettings;
	public FogSettings SunsetFogSettings;
	public FogSettings NightFogSettings;

	protected static GlobalFog mainGlobalFog;
	protected static GlobalFog flyGlobalFog;

	public class WeightInfo
	{
		public FogZone Zone;
		public float Weight;
	}

	//==============================================================================================================================

	public static void UpdateZoneWeights(Vector3 _gameCenter)
	{
		CurZoneWeights.Clear();

		// Determine the weights of each zone
		foreach (FogZone zone in FogZones)
		{
			float w = zone.GetZoneWeight(_gameCenter);
			if (w > 0f)
			{
				CurZoneWeights.Add(new WeightInfo { Zone = zone, Weight = w });
			}
		}
	}

	//==============================================================================================================================
	//	PROPERTIES
	//==============================================================================================================================

	public FogSettingsCurves TimeOfDayCurves
	{
		get { return timeOfDayCurves; }
	}

	public FogSettings TimeOfDayFogSettings
	{
		get { return timeOfDayFogSettings; }
	}

	//==============================================================================================================================
	//	METHODS
	//==============================================================================================================================

	public void UpdateTimeOfDayFogSettings()
	{
		// Without a day-night cycle, the previously computed values are kept as they are.
		if (DayNightCycle.Instance == null)
		{
			return;
		}

		// One instance is reused and overwritten, so anything holding the reference sees later
		// updates.
		if (timeOfDayFogSettings == null)
		{
			timeOfDayFogSettings = new FogSettings();
		}
		timeOfDayFogSettings.StartDistance = TimeOfDayCurves.startDistanceCurve.Evaluate(DayNightCycle.Instance.CurvePos);
		timeOfDayFogSettings.GlobalDensity = TimeOfDayCurves.globalDensityCurve.Evaluate(DayNightCycle.Instance.CurvePos);
		timeOfDayFogSettings.HeightScale = TimeOfDayCurves.heightScaleCurve.Evaluate(DayNightCycle.Instance.CurvePos);
		timeOfDayFogSettings.Height = TimeOfDayCurves.heightCurve.Evaluate(DayNightCycle.Instance.CurvePos);

		float fogColorRed = TimeOfDayCurves.fogColorCurveRed.Evaluate(DayNightCycle.Instance.CurvePos);
		float fogColorGreen = TimeOfDayCurves.fogColorCurveGreen.Evaluate(DayNightCycle.Instance.CurvePos);
		float fogColorBlue = TimeOfDayCurves.fogColorCurveBlue.Evaluate(DayNightCycle.Instance.CurvePos);
		timeOfDayFogSettings.FogColor = new Color(fogColorRed, fogColorGreen, fogColorBlue);
	}

	public static void UpdateFog(Vector3 _gameCenter)
	{

		if (mainGlobalFog == null)
		{
            mainGlobalFog = Camera.main.GetComponent<GlobalFog>();
        }

		if (defaultFog == null)
		{
		    if (mainGlobalFog != null)
		    {
		        defaultFog = new FogSettings
		        {
		            FogColor = mainGlobalFog.globalFogColor,
		            GlobalDensity = mainGlobalFog.globalDensity,
		            Height = mainGlobalFog.height,
		            HeightScale = mainGlobalFog.heightScale,
		            StartDistance = mainGlobalFog.startDistance
		        };
		    }

		    if (FlyCamera.Instance != null)
		    {
		        flyGlobalFog = FlyCamera.Instance.GetComponent<GlobalFog>();
		    }
		}

	    // Nothing is changed until a default exists, because the blend below falls back to it.
	    if (defaultFog == null)
	    {
	        return;
	    }

        UpdateZoneWeights(_gameCenter);

		// Update fog
		WeightInfo curZone = null;
		WeightInfo lastZone = null;
		foreach (WeightInfo weight in CurZoneWeights)
		{
			// A higher-priority entry takes the current slot, and the displaced zone becomes last
			// only while last is still empty; with priorities 1, 2 and 3 in that order, cur ends
			// as 3 and last as 1. An entry that ties with cur is considered only for the last
			// slot.
			if (curZone == null || (weight.Zone.Priority > curZone.Zone.Priority))
            {
                if (curZone != null && lastZone == null)
                {
                    lastZone = curZone;
                }

				curZone = weight;
			}
            else if (lastZone == null || (weight.Zone.Priority > lastZone.Zone.Priority))
            {
                lastZone = weight;
			}
		}

		GlobalFog globalFog = curGlobalFog;
		if (globalFog != null)
		{
			// Settings for current zone
			FogSettings cur = defaultFog;
			float curFogWeight = 0f;
			if (curZone != null)
			{
				if (curZone.Zone.UseTimeOfDay)
				{
					curZone.Zone.UpdateTimeOfDayFogSettings();
					cur = curZone.Zone.TimeOfDayFogSettings;
				}
				else
				{
					cur = curZone.Zone.FogSettings;
				}
				curFogWeight = curZone.Weight;
			}

			FogSettings last = defaultFog;
			float lastFogWeight = 0f;
			if (lastZone != null)
			{
				if (lastZone.Zone.UseTimeOfDay)
				{
					lastZone.Zone.UpdateTimeOfDayFogSettings();
					last = lastZone.Zone.TimeOfDayFogSettings;
				}
				else
				{
					last = lastZone.Zone.FogSettings;
				}
				lastFogWeight = lastZone.Weight;
			}

			FogSettings fogSettings = null;
			// These shortcuts apply one setting unblended: equal weights, equal settings, or cur
			// at full weight with no last all use cur, and the reverse case uses last.
			if (((curFogWeight == lastFogWeight) ||
				cur.Equals(last) ||
				((curFogWeight == 1f) && (lastFogWeight == 0f))))
			{
				fogSettings = cur;
			}
			else if ((curFogWeight == 0f) && (lastFogWeight == 1f))
			{
				fogSettings = last;
			}

			if (fogSettings == null)
			{
                // Blends from last toward cur by cur's weight: with start distances of 100 and 50
                // and a weight of 0.4, the result is 80.
                globalFog.startDistance = Mathf.Lerp(last.StartDistance, cur.StartDistance, curFogWeight);
                globalFog.globalDensity = Mathf.Lerp(last.GlobalDensity, cur.GlobalDensity, curFogWeight);
                globalFog.heightScale = Mathf.Lerp(last.HeightScale, cur.HeightScale, curFogWeight);
                globalFog.height = Mathf.Lerp(last.Height, cur.Height, curFogWeight);
                globalFog.globalFogColor = Color.Lerp(last.FogColor, cur.FogColor, curFogWeight);
				// The render path follows cur, not the blend.
				UpdateRenderPath(cur);
			}
			else
			{
				globalFog.startDistance = fogSettings.StartDistance;
				globalFog.globalDensity = fogSettings.GlobalDensity;
				globalFog.heightScale = fogSettings.HeightScale;
				globalFog.height = fogSettings.Height;
				globalFog.globalFogColor = fogSettings.FogColor;
				UpdateRenderPath(fogSettings);
			}
		}
	}

	//==============================================================================================================================
	//	MONOBEHAVIOR METHODS
	//==============================================================================================================================

	protected void OnEnable()
	{
		// OnEnable runs before Start, so Start is called here to cache the collider before the
		// zone can be weighed; Unity still calls Start later.
		Start();
		timeOfDayCurves = new FogSettingsCurves(DayFogSettings, SunsetFogSettings, NightFogSettings);
	    // The check keeps repeated enables from adding the zone twice.
	    if(!FogZones.Contains(this))
		    FogZones.Add(this);
	}

	protected void OnDisable()
	{
		FogZones.Remove(this);
	}

    //==============================================================================================================================

    private static void UpdateRenderPath(FogSettings fogSettings)
	{
		Camera.main.renderingPath = fogSettings.UseForwardRendering ? RenderingPath.Forward : RenderingPath.DeferredShading;
	}

	//==============================================================================================================================
	//	INTERNAL PROPERTIES
	//==============================================================================================================================

	protected static GlobalFog curGlobalFog
	{
		get
		{
		    // While the fly camera toggle is on, fog is written to the fly camera's component.
		    if (!ToggleFlyCamera.IsOn)
		    {
		        return mainGlobalFog;
		    }

		    return flyGlobalFog;
		}
	}
}

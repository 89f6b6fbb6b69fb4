/*
 * Puts the "God", "Demigod" and "Immortal" access levels into an overhead RTS camera, and only
 * while the fly camera is off. Turning it on silences the FMOD listener and enables the RTS camera
 * with a terrain height lookup. It also hides the CameraPosition object beside the camera, moves
 * the camera to the player, and makes it the day-night centre. Turning it off undoes the listener,
 * camera, CameraPosition and day-night steps. The static Update keeps the client module's range
 * override on the camera's look-at point, and Execute calls it at once so the override follows the
 * toggle.
 */
using UnityEngine;

public class ToggleGodView : PlayerAction
{
    /// <summary>
    /// ToggleFlyCamera.CanUse reads this flag, which keeps the two camera modes from being switched
    /// on together.
    /// </summary>
    public static bool IsOn;
    /// <summary>
    /// While the view is off, every coordinate is set to float.MaxValue, so the first update after
    /// switching on is far beyond 5 units and sends.
    /// </summary>
    static Vector3 lastUpdatePosition;
    /// <summary>
    /// Fetched from the RTS camera the first time the view is switched on, then kept.
    /// </summary>
    static RtsCameraMouse rtsMouseComp;

    /// <summary>
    /// While on, this sends the look-at point only once it has moved more than 5 units from the
    /// last sent point. Starting from (0,0,0), a move to (6,0,0) sends, but (3,0,4) at exactly 5
    /// does not. While off, it sends the disable message on every call.
    /// </summary>
    public static void Update()
    {
        // every so often update range override message for the terrain manager
        if (IsOn)
        {
            Vector3 curPos = RtsCamera.Instance.LookAt;
            if (Vector3.Distance(lastUpdatePosition, curPos) > 5f)
            {
                lastUpdatePosition = curPos;
                GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendUpdateRangeOverrideMessage(true, curPos);
            }
        }
        else
        {
            lastUpdatePosition = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendUpdateRangeOverrideMessage(false, Vector3.zero);
        }
    }

    /// <summary>
    /// Write-only and ignored while the view is off. It therefore reaches the cached mouse
    /// component only after Execute has switched the view on and filled that component.
    /// </summary>
    public static bool AllowScreenEdgeMove
    {
        set
        {
            if (IsOn)
            {
                rtsMouseComp.AllowScreenEdgeMove = value;
            }
        }
    }

	public override bool IsValid
	{
		get
		{
            return true;
		}
	}

	public override string DisplayName
	{
        get
        {
            return "Toggle God Mode";
        }
        set { }
	}

    public override string TooltipString
    {
        get { return ""; }
    }

    public override string IconSprite
    {
        get
        {
            return "";
        }
        set { }
    }

	public override bool CanUse
	{
		get
		{
			return (GameObjectSingleton<ApplicationController>.Instance.AccessLevel == "God" || GameObjectSingleton<ApplicationController>.Instance.AccessLevel == "Demigod" || GameObjectSingleton<ApplicationController>.Instance.AccessLevel == "Immortal") && !ToggleFlyCamera.IsOn;
		}
	}

	public override bool Equals(object obj)
	{
		return obj is ToggleGodView;
	}

	public override void Execute()
	{
        if (!this.CanUse)
            return;

        IsOn = !IsOn;

        if (IsOn)
        {
            if (rtsMouseComp == null)
            {
                rtsMouseComp = RtsCamera.Instance.GetComponent<RtsCameraMouse>();
            }

            // The listener is searched for again on every toggle rather than cached.
            Object.FindObjectOfType<FMODUnity.StudioListener>().enabled = false;
            RtsCamera.Instance.SetEnabled(true);
            // Hands the RTS camera this instance's height function. The off branch leaves it
            // assigned.
            RtsCamera.Instance.GetTerrainHeight = GetTerrainHeightFunction;
            RtsCamera.Instance.transform.parent.Find("CameraPosition").gameObject.SetActive(false);
            RtsCamera.Instance.transform.position = GameObjectSingleton<ApplicationController>.Instance.Player.transform.position;
            if (DayNightCycle.Instance != null)
                DayNightCycle.Instance.GameCenter = RtsCamera.Instance.CameraTarget;
        }
        else
        {
            Object.FindObjectOfType<FMODUnity.StudioListener>().enabled = true;
            RtsCamera.Instance.SetEnabled(false);
            RtsCamera.Instance.transform.parent.Find("CameraPosition").gameObject.SetActive(true);
            if (DayNightCycle.Instance != null)
                DayNightCycle.Instance.GameCenter = GameObjectSingleton<ApplicationController>.Instance.Player.transform;
        }

        // Switching off always sends the disable message here. Switching on sends when the look-at
        // point is more than 5 units from the last sent one.
        Update();
    }

    /// <summary>
    /// Returns UnityUtil.GetDynamicSurfaceY for the point (x, 0, z), so the y passed in is always
    /// 0.
    /// </summary>
    private float GetTerrainHeightFunction(float x, float z)
    {
        return UnityUtil.GetDynamicSurfaceY(new Vector3(x, 0f, z));
    }
}

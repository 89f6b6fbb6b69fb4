/*
 * Switches between the normal game camera and a free-flying camera, for accounts above "Mortal"
 * and only while the god view is off. Turning it on silences the main FMOD listener and enables
 * the fly camera. It also hides the input controller's CameraRotationPoint, points vegetation
 * rendering and the day-night cycle at the fly camera, and raises quality and shadow distance.
 * Turning it off reverses each step and restores the saved quality values. The static Update,
 * called from outside, keeps the client module's range override following the fly camera. All
 * state is static and shared.
 */
using UnityEngine;

public class ToggleFlyCamera : PlayerAction
{
    /// <summary>
    /// ToggleGodView.CanUse reads this flag, so neither camera mode can be switched on through
    /// these actions while the other is on.
    /// </summary>
    public static bool IsOn;
    /// <summary>
    /// Found once with FindObjectOfType and reused afterwards. The off branch relies on the on
    /// branch having set it.
    /// </summary>
    static FMODUnity.StudioListener mainListener;
    /// <summary>
    /// The last position sent as a range override. While the camera is off, every coordinate is set
    /// to float.MaxValue, so the first distance check after switching on exceeds 5 and sends at
    /// once.
    /// </summary>
    static Vector3 lastUpdatePosition;
    /// <summary>
    /// Quality level and shadow distance are saved when the camera is switched on and written back
    /// when it is switched off.
    /// </summary>
    static int previousQualitySetting;
    static float previousShadowDistance;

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
            return "Toggle Fly Camera";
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

    /// <summary>
    /// While on, this sends the fly camera position only after it has moved more than 5 units from
    /// the last sent position. For example, a move from (0,0,0) to (3,0,4) is exactly 5 and sends
    /// nothing. While off, it sends the disable message on every call.
    /// </summary>
    public static void Update()
    {
        // every so often update range override message for the terrain manager
        if (IsOn)
        {
            Vector3 curPos = FlyCamera.Instance.transform.position;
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

	public override bool CanUse
	{
		get
		{
            return GameObjectSingleton<ApplicationController>.Instance.AccessLevel != "Mortal" && !ToggleGodView.IsOn;
		}
	}

	public override bool Equals(object obj)
	{
		return obj is ToggleFlyCamera;
	}

	public override void Execute()
	{
        if (!this.CanUse)
            return;

        IsOn = !IsOn;

        if (IsOn)
        {
            if (mainListener == null)
            {
                mainListener = Object.FindObjectOfType<FMODUnity.StudioListener>();
            }
            mainListener.enabled = false;
            FlyCamera.Instance.SetEnabled(true);
            InputController.Instance.transform.Find("CameraRotationPoint").gameObject.SetActive(false);
            // Vegetation rendering follows the fly camera until the off branch hands it back to
            // the game camera.
            AwesomeTechnologies.VegetationStudio.VegetationStudioManager.SetCamera(FlyCamera.Instance.GetComponent<Camera>());

            if (DayNightCycle.Instance != null)
                DayNightCycle.Instance.GameCenter = FlyCamera.Instance.transform;

            // Both values are read before SetQualityLevel, because applying a quality level also
            // applies that level's shadow distance. For the same reason, shadowDistance is
            // assigned after the level, both here and when restoring.
            previousQualitySetting = QualitySettings.GetQualityLevel();
            previousShadowDistance = QualitySettings.shadowDistance;
            QualitySettings.SetQualityLevel(5);
            QualitySettings.shadowDistance = 500f;
        }
        else
        {
            mainListener.enabled = true;
            FlyCamera.Instance.SetEnabled(false);
            AwesomeTechnologies.VegetationStudio.VegetationStudioManager.SetCamera(GameObjectSingleton<ApplicationController>.Instance.GameCamera);
            InputController.Instance.transform.Find("CameraRotationPoint").gameObject.SetActive(true);

            if (DayNightCycle.Instance != null)
                DayNightCycle.Instance.GameCenter = GameObjectSingleton<ApplicationController>.Instance.Player.transform;

            QualitySettings.SetQualityLevel(previousQualitySetting);
            QualitySettings.shadowDistance = previousShadowDistance;
        }
	}
}

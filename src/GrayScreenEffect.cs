/*
 * Fades the game camera's color grading saturation from 1 to 0 over two seconds and restores the
 * saved saturation when destroyed.
 */
using FMODUnity;
using UnityEngine;
using CoreUtil;
using UnityEngine.PostProcessing;

public class GrayScreenEffect : MonoBehaviour
{
    ColorGradingModel colorModel;
	public float OldSaturation = 1f;
	float effectCounter;

	void Start()
    {
        PostProcessingBehaviour camPostProcess = GameObjectSingleton<ApplicationController>.Instance.GameCamera.GetComponent<PostProcessingBehaviour>();
        if (camPostProcess)
        {
            PostProcessingProfile myCamProfile = camPostProcess.profile;
            colorModel = myCamProfile.colorGrading;
            OldSaturation = colorModel.settings.basic.saturation;
			// A sibling effect's saved value replaces the one just read, so a stacked effect
			// restores the saturation from before the first effect rather than an already faded
			// one.
			foreach (GrayScreenEffect effect in transform.parent.GetComponentsInChildren<GrayScreenEffect>())
			{
				if (effect != this)
					OldSaturation = effect.OldSaturation;
			}

            myCamProfile.colorGrading.enabled = true;
        }
    }

	void Update()
	{
		effectCounter += Time.deltaTime;
		ColorGradingModel.Settings newSettings = colorModel.settings;
		if (effectCounter < 2f)
		{
			// The ramp is linear: at 0.5 seconds the saturation is 0.75.
			newSettings.basic.saturation = 1f - ((float)effectCounter / 2f);
		}
		else
		{
			newSettings.basic.saturation = 0f;
		}
		// The settings are copied, changed and assigned back as a whole.
		colorModel.settings = newSettings;
	}

	void OnDestroy()
    {
		ColorGradingModel.Settings newSettings = colorModel.settings;
		newSettings.basic.saturation = OldSaturation;
		colorModel.settings = newSettings;
	}
}

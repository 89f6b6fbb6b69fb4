/*
 * Sets an override glow on the enclosing DynamicObject from effect arguments and clears it on
 * destroy; only one such effect under a parent stays alive.
 */
using UnityEngine;
using CoreUtil;

public class ObjectGlowEffect : MonoBehaviour
{
	[HideInInspector]
	public bool Inactive;

	//==============================================================================================================================
	//	INTERNAL METHODS
	//==============================================================================================================================

	private void InitEffect(string _effectArgs)
	{
		// Make sure we are the only one active
		if (transform.parent != null)
		{
			ObjectGlowEffect[] effects = transform.parent.GetComponentsInChildren<ObjectGlowEffect>();
			foreach (ObjectGlowEffect effect in effects)
			{
				if (effect != this)
				{
					// The flag is set before destruction so that the other effect's OnDestroy
					// leaves alone the glow this effect is about to set.
					effect.Inactive = true;
					Destroy(effect.gameObject);
				}
			}
		}

		DynamicObject dynObj = GetComponentInParent<DynamicObject>();
		if (dynObj != null)
		{
			Color color = Color.white;
			bool doPulse = false;

			// Missing arguments keep white and no pulsing; bool.Parse accepts true or false in any
			// letter case and throws on any other text.
			string colorArg = UnityUtil.ExtractEffectArg(_effectArgs, "Color");
			if (colorArg != null)
			{
				color = NGUITools.ParseColor(colorArg);
			}

			string pulsingArg = UnityUtil.ExtractEffectArg(_effectArgs, "Pulsing");
			if (pulsingArg != null)
			{
				doPulse = bool.Parse(pulsingArg);
			}

			dynObj.SetOverrideGlow(color, doPulse);
		}
	}

	void OnDestroy()
	{
		if (!Inactive)
		{
			DynamicObject dynObj = GetComponentInParent<DynamicObject>();
			if (dynObj != null)
			{
				dynObj.ClearOverrideGlow();
			}
		}
	}
}

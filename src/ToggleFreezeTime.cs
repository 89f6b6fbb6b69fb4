/*
 * For accounts above "Mortal", switches Unity's global time scale between 0, which stops scaled
 * time, and 1.
 */
using UnityEngine;

public class ToggleFreezeTime : PlayerAction
{
    /// <summary>
    /// Static, so every instance shares one frozen state. Unfreezing always writes 1, not whatever
    /// scale was in effect before freezing.
    /// </summary>
    static bool isFrozen;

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
            return "Toggle Freeze Time";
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
            return GameObjectSingleton<ApplicationController>.Instance.AccessLevel != "Mortal";
		}
	}

	public override bool Equals(object obj)
	{
		return obj is ToggleFreezeTime;
	}

	public override void Execute()
	{
        if (!this.CanUse)
            return;

        // The branch is chosen from this flag, not by reading Time.timeScale.
        if (!isFrozen)
        {
            Time.timeScale = 0f;
            isFrozen = true;
        }
        else
        {
            Time.timeScale = 1f;
            isFrozen = false;
        }
	}
}

/*
 * For access levels other than "Mortal" and "Immortal", hides or shows the local player's model by
 * deactivating or activating its "Model" child.
 */
using UnityEngine;

public class ToggleHidePlayer : PlayerAction
{
    /// <summary>
    /// Records what this action last did, not the model's actual active state. It is static and
    /// shared.
    /// </summary>
    public static bool IsHidden;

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
            return "Toggle Hide Player";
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
			return GameObjectSingleton<ApplicationController>.Instance.AccessLevel != "Mortal" && GameObjectSingleton<ApplicationController>.Instance.AccessLevel != "Immortal";
		}
	}

	public override bool Equals(object obj)
	{
		return obj is ToggleHidePlayer;
	}

	public override void Execute()
	{
        if (!this.CanUse)
            return;

        // Looks up the direct child named "Model" on every call, so that child must exist whenever
        // the action runs.
        GameObject model = GameObjectSingleton<ApplicationController>.Instance.Player.transform.Find("Model").gameObject;

        if (!IsHidden)
        {
            model.SetActive(false);
            IsHidden = true;
        }
        else
        {
            model.SetActive(true);
            IsHidden = false;
        }
	}
}

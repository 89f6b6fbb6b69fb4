/// <summary>
/// For access levels other than "Mortal", asks the day-night cycle to toggle its skybox. The skybox
/// state is held by the cycle, not by this action.
/// </summary>
public class ToggleSkyboxAction : PlayerAction
{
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
            return "Toggle Skybox";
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
		return obj is ToggleSkyboxAction;
	}

	public override void Execute()
	{
        if (!this.CanUse)
        {
            return;
        }

        // With no day-night cycle in the scene, the call is skipped and nothing changes.
        if (DayNightCycle.Instance != null)
        {
            DayNightCycle.Instance.ToggleSkybox();
        }
	}
}

/// <summary>
/// Lets any account whose access level is not "Mortal" ask the input controller to move the camera
/// focus on to its next target. Every instance compares equal to every other, and assignments to
/// DisplayName are ignored.
/// </summary>
public class CycleCameraFocus : PlayerAction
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
            return "Cycle Camera Focus";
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
		return obj is CycleCameraFocus;
	}

	public override void Execute()
	{
        // Execute checks the access rule again, so a direct call at the "Mortal" level does
        // nothing.
        if (!this.CanUse)
            return;

        InputController.Instance.CycleCameraFocus();
	}
}

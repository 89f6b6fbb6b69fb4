/// <summary>
/// For access levels other than "Mortal", sets the static MobileInstance.CameraFocusObj to the
/// player object held by the application controller. Because the field is static, every reader of
/// it sees the change.
/// </summary>
public class ResetCameraFocus : PlayerAction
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
            return "Reset Player Focus";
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
		return obj is ResetCameraFocus;
	}

	public override void Execute()
	{
        // Checked again here, so direct calls follow the same access rule.
        if (!this.CanUse)
            return;

        MobileInstance.CameraFocusObj = GameObjectSingleton<ApplicationController>.Instance.Player;
	}
}

/// <summary>
/// For access levels other than "Mortal" and "Immortal", passes the no-draw toggle to the client
/// object manager. The on or off state is held there; this action keeps none itself.
/// </summary>
public class ToggleShowNoDraws : PlayerAction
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
            return "Toggle Show No Draws";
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
		return obj is ToggleShowNoDraws;
	}

	public override void Execute()
	{
        // Checked again here, so a direct call at a barred level changes nothing.
        if (!this.CanUse)
            return;

        ClientObjectManager.Instance.ToggleNoDraws();
	}
}

/// <summary>
/// Requests the allegiance window by playing the button click sound and then sending the
/// "allegiance" script command through the client module. It does not open a panel itself. Whether
/// the window counts as active is read back from the floating panel manager.
/// </summary>
public class ToggleAllegianceWindowAction : PlayerAction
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
            return "Toggle Allegiance Window";
        }
        set { }
	}

    public override string TooltipString
    {
        // The tooltip is the colour-tagged title followed by the text from CheckShortcut.
        get { return "[0099FF]Allegiance Window" + CheckShortcut() + "[-]"; }

    }

    public override string IconSprite
    {
        get
        {
            return "";
        }
        set { }
    }

    public override string InputId
    {
        get { return "ToggleAllegianceWindowAction"; }
    }

    /// <summary>
    /// True only while a floating panel manager exists and holds a panel named "Allegiance". With
    /// no manager, it reports false.
    /// </summary>
    public override bool IsActive
    {
        get
        {
            FloatingPanelManager fpmRef = FloatingPanelManager.Instance;
            if (fpmRef != null && fpmRef.HasPanel("Allegiance"))
            {
                return true;
            }

            return false;
        }
    }

	public override bool CanUse
	{
		get
		{
			return true;
		}
	}

	public override bool Equals(object obj)
	{
		return obj is ToggleAllegianceWindowAction;
	}

	public override void Execute()
	{
        if (!this.CanUse)
            return;
        // The click sound plays before the command is sent, every time Execute passes the CanUse
        // check.
        GameObjectSingleton<ApplicationController>.Instance.PlayOnButtonClick();
        GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("allegiance", 0UL);
    }
}

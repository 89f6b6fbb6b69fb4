/// <summary>
/// Works as a hold-to-show switch: HoldKey raises the static IsActive flag and Execute lowers it.
/// The flag is therefore true from a HoldKey call until the next Execute call.
/// </summary>
public class ShowAllNamesAction : PlayerAction
{
    /// <summary>
    /// Static, so every instance and every outside reader share one value.
    /// </summary>
    public static bool IsActive;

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
            return "Show All Names";
        }
        set { }
	}

    public override string TooltipString
    {
        // The title and the text from CheckShortcut sit inside a colour tag pair, followed by a
        // line of description.
        get { return "[0099FF]Show All Names" + CheckShortcut() + "[-]\nWhen key is pressed, all names and healthbars will appear on the screen."; }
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
			return true;
		}
    }

    public override string InputId
    {
        get { return "ShowAllNamesAction"; }
    }

	public override bool Equals(object obj)
	{
		return obj is ShowAllNamesAction;
	}

    public override void HoldKey()
    {
        IsActive = true;
    }

	public override void Execute()
	{
        IsActive = false;
	}
}

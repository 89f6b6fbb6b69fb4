/// <summary>
/// For the "God" access level only, sends the "ToggleGodWindow" script command through the client
/// module. Whether the window counts as open is read from the floating panel manager's
/// "GodCommandWindow" panel.
/// </summary>
public class ToggleGodPanelAction : PlayerAction
{
	public override bool IsValid
	{
		// The first operand uses Unity's object truth test, so a missing or destroyed application
		// controller makes the action invalid instead of reaching AccessLevel.
		get { return GameObjectSingleton<ApplicationController>.Instance && GameObjectSingleton<ApplicationController>.Instance.AccessLevel == "God"; }
	}

	public override string DisplayName
	{
		get { return "Toggle God Window"; }
		set { }
	}

    public override string TooltipString
    {
        get { return "[0099FF]God Window" + CheckShortcut() + "[-]"; }
    }

    public override string IconSprite
	{
		get { return ""; }
		set { }
	}

    public override bool IsActive
    {
        get
        {
            FloatingPanelManager fpmRef = FloatingPanelManager.Instance;
            if (fpmRef != null && fpmRef.HasPanel("GodCommandWindow"))
            {
                return true;
            }

            return false;
        }
    }

    public override bool CanUse
	{
		// Uses the same rule as IsValid, so the action is usable exactly when it is valid.
		get { return IsValid; }
	}

	public override bool Equals(object obj)
	{
		return obj is ToggleGodPanelAction;
	}

	public override void Execute()
	{
        if (this.CanUse) {
            GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("ToggleGodWindow", 0);
        }
	}
}

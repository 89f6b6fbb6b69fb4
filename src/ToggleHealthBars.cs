/// <summary>
/// Cycles a static health bar mode through Active, All and None and announces the new mode by name
/// in the chat window. Unlike the overhead-name settings, the mode is not saved to player
/// preferences.
/// </summary>
public class ToggleHealthBars : PlayerAction
{
    public enum HealthBarState
    {
        Active,
        All,
        None
    }

    /// <summary>
    /// Starts at Active, the enum's zero value, and is shared by all instances.
    /// </summary>
    public static HealthBarState CurState;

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
            return "Toggle Health Bars";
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

    public override string InputId
    {
        get { return "ToggleHealthBars"; }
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
		return obj is ToggleHealthBars;
	}

	public override void Execute()
	{
        if (!this.CanUse)
            return;

        // Adds one modulo 3: Active goes to All, All goes to None, and None (2) wraps to (3 % 3) =
        // 0, which is Active.
        CurState = (HealthBarState)(((int)CurState + 1) % 3);
        GameObjectSingleton<ApplicationController>.Instance.GameUI.ChatWindow.SystemMessage("Health Bars: " + System.Enum.GetName(typeof(HealthBarState), CurState), null);
	}
}

/// <summary>
/// Requests sneaking on or off by sending the "sneak on" or "sneak off" script command through the
/// client module, choosing the opposite of the static IsSneaking flag. The action reports itself as
/// active exactly when that flag is set.
/// </summary>
public class ToggleSneakAction : PlayerAction
{
    /// <summary>
    /// This class only reads the flag. Execute keeps sending the same command until something else
    /// updates it.
    /// </summary>
    public static bool IsSneaking;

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
            return "Toggle Sneak";
        }
        set { }
    }

    public override string TooltipString
    {
        // The tooltip is the colour-tagged title with the CheckShortcut text, followed by a line
        // of description.
        get { return "[0099FF]Toggle Sneak" + CheckShortcut() + "[-]\nAttempt to hide in the shadows."; }
    }

    public override string IconSprite
    {
        get
        {
            return "";
        }
        set { }
    }

    public override bool IsActive
    {
        get
        {
            return IsSneaking;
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
        return obj is ToggleSneakAction;
    }

    public override void Execute()
    {
        if (!this.CanUse)
        {
            return;
        }

        SetActive(!IsSneaking);
    }

    /// <summary>
    /// A public entry point that sends the command for the requested state directly, without the
    /// CanUse check that Execute makes.
    /// </summary>
    public void SetActive(bool _isActive)
    {
        if (_isActive)
        {
            GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("sneak on", 0UL);
        }
        else
        {
            GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("sneak off", 0UL);
        }
    }
}

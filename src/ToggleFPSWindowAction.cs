/// <summary>
/// Shows or hides the DebugUI component on the game UI by flipping its enabled flag. The component
/// is looked up on first use and cached.
/// </summary>
public class ToggleFPSWindowAction : PlayerAction
{
    /// <summary>
    /// Stays null while the game UI has no DebugUI, so each call retries the lookup and otherwise
    /// does nothing.
    /// </summary>
    DebugUI _debugComp;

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
            return "Toggle FPS UI";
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
			return true;
		}
	}

    public override string InputId
    {
        get { return "ToggleFPSWindowAction"; }
    }

	public override bool Equals(object obj)
	{
		return obj is ToggleFPSWindowAction;
	}

	public override void Execute()
	{
        if (_debugComp == null)
        {
            _debugComp = GameObjectSingleton<ApplicationController>.Instance.GameUI.GetComponent<DebugUI>();
        }

        if (_debugComp != null)
        {
            // ToggleUIAction flips this same component when Left Shift is held, so both actions
            // act on one shared enabled state.
            _debugComp.enabled = !_debugComp.enabled;
        }
	}
}

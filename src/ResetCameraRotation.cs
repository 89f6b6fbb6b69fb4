/// <summary>
/// Puts the input controller's camera rotator back to a fixed rotation value of 315. Any player can
/// use it, and the controller reference is fetched on first use and then kept.
/// </summary>
public class ResetCameraRotation : PlayerAction
{
    /// <summary>
    /// Filled on demand from InputController.Instance. While that instance is null, each call looks
    /// it up again and makes no change.
    /// </summary>
    InputController _controllerRef;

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
            return "Reset Camera Rotation";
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
        get { return "ResetCameraRotation"; }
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
		return obj is ResetCameraRotation;
	}

	public override void Execute()
	{
        if (_controllerRef == null)
        {
            _controllerRef = InputController.Instance;
        }

        // Both conditions must hold, so a missing controller makes the call a no-op instead of an
        // error.
        if (CanUse && _controllerRef != null)
        {
            _controllerRef.CameraRotator.SetRotation(315f);
        }
	}
}

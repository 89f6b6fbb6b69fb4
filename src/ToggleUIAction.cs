/*
 * Cycles how much of the game UI is visible: everything, everything except the overhead panel, or
 * nothing. With Left Shift held, the same action instead flips the DebugUI component and leaves
 * the mode alone. The mode is static and is not saved.
 */
using UnityEngine;

public class ToggleUIAction : PlayerAction
{
    /// <summary>
    /// Values are in cycle order; Off means no UI is hidden.
    /// </summary>
    public enum Options
    {
        Off,
        HudHidden,
        AllUIHidden
    }

    /// <summary>
    /// Starts at Off, the enum's zero value, and is shared by all instances.
    /// </summary>
    public static Options CurMode;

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
            return "Toggle UI";
        }
        set { }
	}

    public override string TooltipString
    {
        get { return "[FF6666]Hide UI" + CheckShortcut() + "[-]"; }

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
        get { return "ToggleUIAction"; }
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
		return obj is ToggleUIAction;
	}

	public override void Execute()
	{
        if (!CanUse)
            return;

        // This branch returns before the mode advances, so presses with Shift held only flip
        // DebugUI.
        if (Input.GetKey(KeyCode.LeftShift))
        {
            DebugUI ui = GameObjectSingleton<ApplicationController>.Instance.GameUI.GetComponent<DebugUI>();
            if (ui != null)
            {
                ui.enabled = !ui.enabled;
            }

            return;
        }

        // Any of the three parents may be null; a null parent is skipped below.
        GameObject hudParent = GameObjectSingleton<ApplicationController>.Instance.GameUI.HUDParent, commonUIParent = GameObjectSingleton<ApplicationController>.Instance.GameUI.CommonUIParent, overheadParent = GameObjectSingleton<ApplicationController>.Instance.GameUI.OverheadPanelParent;
        // Adds one modulo 3: Off goes to HudHidden, HudHidden goes to AllUIHidden, and AllUIHidden
        // (2) wraps to (3 % 3) = 0, which is Off.
        CurMode = (Options)(((int)CurMode + 1) % 3);
        if (CurMode == Options.Off)
        {
            // Restores every layer, including the floating panel manager that HudHidden turned
            // off.
            FloatingPanelManager.Instance.gameObject.SetActive(true);
            if (hudParent != null)
                hudParent.SetActive(true);
            if (commonUIParent != null)
                commonUIParent.SetActive(true);
            if (overheadParent != null)
                overheadParent.SetActive(true);

        }
        else if (CurMode == Options.HudHidden)
        {
            FloatingPanelManager.Instance.gameObject.SetActive(false);
            if (hudParent != null)
                hudParent.SetActive(false);
            if (commonUIParent != null)
                commonUIParent.SetActive(false);
            if (overheadParent != null)
                overheadParent.SetActive(true);

        }
        else if (CurMode == Options.AllUIHidden)
        {
            // Only the overhead parent is touched here, because the cycle reaches this mode from
            // HudHidden, which has already hidden the floating panels, HUD and common UI.
            if (overheadParent != null)
                overheadParent.SetActive(false);
        }

	}
}

/*
 * Flips the static OverheadPanel.AllNames switch, saves it to player preferences, and echoes the
 * result in the chat window.
 */
using UnityEngine;

public class ToggleAllNamesAction : PlayerAction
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
            return "Toggle Overhead Names";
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
        get { return "ToggleAllNamesAction"; }
    }

    public override bool Equals(object obj)
	{
		return obj is ToggleAllNamesAction;
	}

	public override void Execute()
	{
        if (!this.CanUse)
            return;

        OverheadPanel.AllNames = !OverheadPanel.AllNames;
        // Stored as 1 for on and 0 for off under "AllNames".
        PlayerPrefs.SetInt("AllNames", OverheadPanel.AllNames ? 1 : 0);

        // The message reads "All Names: On" or "All Names: Off" and uses the value written just
        // above.
        GameObjectSingleton<ApplicationController>.Instance.GameUI.ChatWindow.SystemMessage("All Names: " + (OverheadPanel.AllNames ? "On" : "Off"), null);
	}
}

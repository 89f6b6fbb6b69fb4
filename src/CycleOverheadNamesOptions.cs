/*
 * Steps the overhead-name display setting to its next value, saves it to player preferences, and
 * reports the new setting in the chat window as a system message.
 */
using UnityEngine;

public class CycleOverheadNamesOptions : PlayerAction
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
            return "Cycle Overhead Names Options";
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
        get { return "CycleOverheadNamesOptions"; }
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
		return obj is CycleOverheadNamesOptions;
	}

	public override void Execute()
	{
        if (!this.CanUse)
            return;

        // The stored value always lands between 1 and 7. For example, 7 becomes (8 % 7) + 1 = 2,
        // and 3 becomes (4 % 7) + 1 = 5.
        OverheadPanel.ShowNamesOptions = (OverheadPanel.ShowNamesOptionsEnum)(((int)OverheadPanel.ShowNamesOptions + 1) % 7 + 1);
        // PlayerPrefs stores the value as an int under "ShowNamesOptions", so the choice is kept
        // between sessions.
        PlayerPrefs.SetInt("ShowNamesOptions", (int)OverheadPanel.ShowNamesOptions);

        // The message text comes from OverheadPanel.GetOptionsString after the new value has been
        // assigned.
        GameObjectSingleton<ApplicationController>.Instance.GameUI.ChatWindow.SystemMessage(OverheadPanel.GetOptionsString(), null);
	}
}

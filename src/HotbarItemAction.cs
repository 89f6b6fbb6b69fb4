/*
 * Hotbar slot action that forwards each query and its execution to whatever server-provided action
 * currently fills that slot on the local player's hotbar. Slots come in pages of ten. The static
 * CurrentPage is shared by every instance and by the page up and page down actions, and it picks
 * which block of ten a slot index reads. With no local player, each property returns a neutral
 * value such as an empty string, zero or white.
 */
using UnityEngine;

public class HotbarItemAction : PlayerAction
{
    public static int NumPages = 5;
    public static int CurrentPage = 0;
	public int HotbarIndex;

    public ServerUserAction ServerAction
    {
        get
        {
            LocalPlayer localPlayer = GameObjectSingleton<ApplicationController>.Instance.Player;

            if (localPlayer == null)
            {
                return null;
            }
            // Flattens page and slot into one list index; for example, page 2 and slot 3 give 2 *
            // 10 + 3 = 23.
            var hotbarIndex = CurrentPage * 10 + HotbarIndex;
            return localPlayer.HotbarActions[hotbarIndex];
        }
    }
    public HotbarItemAction(int _hotbarIndex)
	{
		HotbarIndex = _hotbarIndex;
	}

	
	public override string InputId
	{
		// Each slot gets its own input id, such as HotbarItemAction3, and CheckShortcut matches
		// key mappings against it.
		get { return "HotbarItemAction" + HotbarIndex; }
	}
	
	public override bool IsValid
	{
		get
		{
			ServerUserAction serverUserAction = this.ServerAction;
			return serverUserAction != null && serverUserAction.IsValid;
		}
	}

	public override string DisplayName
	{
		get
		{
			ServerUserAction serverUserAction = this.ServerAction;
			if (serverUserAction == null)
			{
				// Slot indices are zero-based, so slot 0 is labelled Use Hotbar Slot 1 when
				// nothing is bound.
				return "Use Hotbar Slot " + (HotbarIndex + 1);
			}
			return serverUserAction.DisplayName;
		}
        // The setter discards writes; the name is read from the bound action or from the fallback
        // above.
        set { }
    }

	public override string TooltipString
	{
		get
		{
			ServerUserAction serverUserAction = this.ServerAction;
			if (serverUserAction == null)
			{
				return "";
			}
			return serverUserAction.TooltipString;
		}
	}

	public override string IconSprite
	{
		get
		{
			ServerUserAction serverUserAction = this.ServerAction;
			if (serverUserAction == null)
			{
				return "";
			}
			return serverUserAction.IconSprite;
		}
        set { }
    }

	public override bool CanUse
	{
		get
		{
			ServerUserAction serverUserAction = this.ServerAction;
			return serverUserAction != null && serverUserAction.CanUse;
		}
	}

	public override string IconText
	{
		get
		{
			ServerUserAction serverUserAction = this.ServerAction;
			if (serverUserAction == null)
			{
				return "";
			}
			return serverUserAction.IconText;
		}
	}

	public override uint IconObject
	{
		get
		{
			ServerUserAction serverUserAction = this.ServerAction;
			if (serverUserAction == null)
			{
				return 0u;
			}
			return serverUserAction.IconObject;
		}
	}

	public override UnityEngine.Color IconObjectColor
	{
		get
		{
			ServerUserAction serverUserAction = this.ServerAction;
			if (serverUserAction == null)
			{
				return UnityEngine.Color.white;
			}
			return serverUserAction.IconObjectColor;
		}
	}

	public override int IconObjectHue
	{
		get
		{
			ServerUserAction serverUserAction = this.ServerAction;
			if (serverUserAction == null)
			{
				return 0;
			}
			return serverUserAction.IconObjectHue;
		}
	}

	public override uint IconCount
	{
		get
		{
			ServerUserAction serverUserAction = this.ServerAction;
			if (serverUserAction == null)
			{
				return 0u;
			}
			return serverUserAction.IconCount;
		}
	}

    /// <summary>
    /// Two slot actions are equal when their slot indices match, whatever the current page is.
    /// </summary>
    public override bool Equals(object obj)
    {
        HotbarItemAction action = obj as HotbarItemAction;

        if (action == null)
        {
            return false;
        }

        return action.HotbarIndex == this.HotbarIndex;
    }
	
	
	public override void Execute()
	{
        // While hotbar switching is enabled, a slot key selects a page instead of using the slot;
        // with 5 pages, slot 7 selects page 7 % 5 = 2.
        if (InputController.Instance.SwitchHotbarEnabled)
        {
            CurrentPage = HotbarIndex % HotbarItemAction.NumPages;
        }
        else
        {
            // Read once so that the null check and the call use the same action.
            var serverAction = this.ServerAction;
            if (serverAction != null)
            {
                serverAction.Execute();
            }
        }
	}
}

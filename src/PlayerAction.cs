/*
 * Base type for anything the player can trigger from a key or a slot. Subclasses must supply
 * validity, name, tooltip and icon sprite, while the other icon, use and key members default to
 * empty, zero, white, false or doing nothing.
 */
using UnityEngine;

public abstract class PlayerAction
{
	protected LocalPlayer LocalPlayerRef
	{
		get { return GameObjectSingleton< ApplicationController >.Instance.Player; }
	}

	protected bool IsCastingSpell
	{
		get { return InputController.Instance.IsCastingSpell; }
	}

	public virtual string InputId
    {
        get { return ""; }
    }

	public abstract bool IsValid
	{
		get;
	}

	public abstract string DisplayName
	{
		get;
		set;
	}

	public virtual string TooltipTitle
	{
		get { return null; }
	}

	public abstract string TooltipString
	{
		get;
	}

	public abstract string IconSprite
	{
		get;
		set;
	}

	public virtual bool CanUse
	{
		get { return false; }
	}

	public virtual string IconText
	{
		get { return ""; }
		set {  }
	}

	public virtual uint IconObject
	{
		get { return 0; }
		set { }
	}

    public virtual Color IconObjectColor
    {
        get { return Color.white; }
        set { }
    }

    public virtual int IconObjectHue
    {
        get { return 0; }
        set { }
    }

	public virtual uint IconCount
	{
		get { return 0; }
		set { }
	}

	public virtual bool ShowFrame
	{
		get { return true; }
	}

	public virtual bool IsActive
	{
		get { return false; }
	}

	public virtual void Execute()
	{
	}

    public virtual void KeyDown()
    {
    }

    public virtual void HoldKey()
    {
    }

    public virtual string CheckShortcut()
    {
        // Returns text such as " (C)" for the first mapping whose id equals InputId and whose key
        // is not None; an action with an empty InputId never shows a shortcut.
        if (InputId.Equals(""))
		{
			return "";
		}
        foreach (var mapping in InputController.Instance.AllKeyMappings)
		{
			if (mapping.id.Equals(InputId) && (!mapping.KeyString.Equals("None")))
			{
				return " (" + mapping.KeyString + ")";
			}
		}
		return "";
    }
}

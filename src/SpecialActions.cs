/// <summary>
/// Fixed client actions. The hotbar page up and page down actions rotate the page shared through
/// HotbarItemAction. The others use the current target, toggle combat mode, open the pets window or
/// start a reply, either by sending a script command or chat text through the client module or by
/// prefilling chat input. Each is always valid, has a constant name and tooltip, and compares equal
/// to any other instance of its own type.
/// </summary>
public class HotbarPageUpAction : PlayerAction
{
    public override bool IsValid
    {
        get { return true; }
    }

    public override string DisplayName
    {
        get
        {
            return "Hotbar Page Up";
        }
        set { }
    }

    public override string TooltipString
    {
        get { return "Go to next hotbar page."; }
    }

    public override string IconSprite
    {
        get { return ""; }
        set { }
    }

    public override bool CanUse
    {
        get { return true; }
    }

    public override bool Equals(object obj)
    {
        // Equality is by type alone, so any two page-up actions compare equal.
        return obj is HotbarPageUpAction;
    }

    public override void Execute()
    {
        // Wraps past the last page back to 0; with 5 pages, page 4 goes to page 0.
        var nextPage = (HotbarItemAction.CurrentPage + 1) % HotbarItemAction.NumPages;
        HotbarItemAction.CurrentPage = nextPage;
    }
}

public class HotbarPageDownAction : PlayerAction
{
    public override bool IsValid
    {
        get { return true; }
    }

    public override string DisplayName
    {
        get
        {
            return "Hotbar Page Down";
        }
        set { }
    }

    public override string TooltipString
    {
        get { return "Go to previous hotbar page."; }
    }

    public override string IconSprite
    {
        get { return ""; }
        set { }
    }

    public override bool CanUse
    {
        get { return true; }
    }

    public override bool Equals(object obj)
    {
        return obj is HotbarPageDownAction;
    }

    public override void Execute()
    {
        // Adding NumPages - 1 instead of subtracting 1 keeps the value non-negative before the
        // modulo; page 0 gives (0 + 4) % 5 = 4.
        var num = HotbarItemAction.CurrentPage + HotbarItemAction.NumPages - 1;
        var nextPage = num % HotbarItemAction.NumPages;
        HotbarItemAction.CurrentPage = nextPage;
    }
}

public class UseTargetAction : PlayerAction
{
    public override bool IsValid
    {
        get { return true; }
    }

    public override string DisplayName
    {
        get 
        {
            return "Use your current target"; 
        }
        set { }
    }

    public override string TooltipString
    {
        // The bracketed hex tag colours the title line and [-] ends the colour; CheckShortcut
        // appends the bound key, if there is one.
        get { return "[0099FF]Use Current Target" + CheckShortcut() + "[-]\nAttempt to use your current target. In the case of an npc this will attempt to interact with them."; }
    }

    public override string IconSprite
    {
        get { return ""; }
        set { }
    }

    public override bool CanUse
    {
        get 
        { 
            // Usable only when the application controller, its input controller and a current
            // target all exist.
            return GameObjectSingleton<ApplicationController>.Instance != null && 
                   GameObjectSingleton<ApplicationController>.Instance.InputController != null &&
                   GameObjectSingleton<ApplicationController>.Instance.InputController.CurrentTarget != null; 
        }
    }

    public override bool Equals(object obj)
    {
        return obj is UseTargetAction;
    }

    public override void Execute()
    {
        // Checked again so that executing with no target sends nothing.
        if (CanUse)
        {
            GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("use " + GameObjectSingleton<ApplicationController>.Instance.InputController.CurrentTarget.ObjectId, 0u);
        }
    }
}


public class ToggleCombatModeAction : PlayerAction
{
    public override bool IsValid
    {
        get { return true; }
    }

    public override string DisplayName
    {
        get
        {
            return "Toggle Combat Mode";
        }
        set { }
    }

    public override string TooltipString
    {
        get { return "[0099FF]Toggle Combat Mode" + CheckShortcut() + "[-]\nThis takes your character into and out of combat mode. When your character is in combat mode, he will automatically swing at his current target when it is in range."; }
    }

    public override string IconSprite
    {
        get { return "attack_target"; }
        set { }
    }

    /// <summary>
    /// This id lets CheckShortcut find a key for this action; the other actions here keep the empty
    /// default, so their tooltips show no key.
    /// </summary>
    public override string InputId
    {
        get { return "ToggleCombatModeAction"; }
    }
    public override bool CanUse
    {
        get { return true; }
    }

    public override bool Equals(object obj)
    {
        return obj is ToggleCombatModeAction;
    }

    public override void Execute()
    {
        // Combat mode is toggled by a script command with no local state change.
        GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("toggleCombat", 0u);
    }
}

public class PetsWindowAction : PlayerAction
{
    public override bool IsValid
    {
        get { return true; }
    }

    public override string DisplayName
    {
        get { return "Pets Window"; }
        set { }
    }

    public override string TooltipString
    {
        get { return "[0099FF]Pets Window" + CheckShortcut() + "[-]\nShow a list of your given pets/minions."; }
    }

    public override string IconSprite
    {
        get { return "Feral Rage"; }
        set { }
    }

    public override bool CanUse
    {
        get { return true; }
    }

    public override bool Equals(object obj)
    {
        return obj is PetsWindowAction;
    }

    public override void Execute()
    {
        // Sends /pets as ordinary chat text through the client module.
        GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendChat("/pets");
    }
}

public class ReplyAction : PlayerAction
{
    public override bool IsValid
    {
        get { return true; }
    }

    public override string DisplayName
    {
        get { return "Reply to Message"; }
        set { }
    }

    public override string TooltipString
    {
        get { return "[0099FF]Reply to Message" + CheckShortcut() + "[-]\nReply to the last person to private message you."; }
    }

    public override string IconSprite
    {
        get { return "taunt"; }
        set { }
    }

    public override bool CanUse
    {
        get { return true; }
    }

    public override bool Equals(object obj)
    {
        return obj is ReplyAction;
    }

    public override void Execute()
    {
        // Opens chat input prefilled with /r and a space, ready for the message text.
        GameObjectSingleton<ApplicationController>.Instance.GameUI.ChatWindow.EnterChat("/r ");
    }
}

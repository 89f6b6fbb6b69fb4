/*
 * Toggles the guild window by playing a click sound and sending the guild script command. The
 * action shows as active while the floating panel manager holds a panel named GuildWindow.
 */
using Drasavel;


public class ToggleGuildWindowAction : PlayerAction
{
    #region Properties
    public override bool IsValid { get { return true; } }
    public override string DisplayName { get { return "Toggle Guild Window"; } set { } }
    public override string TooltipString { get { return "[0099FF]Guild Window" + CheckShortcut() + "[-]"; } }
    public override string IconSprite { get { return ""; } set { } }
    public override string InputId { get { return "ToggleGuildWindowAction"; } }
    public override bool IsActive
    {
        get
        {
            FloatingPanelManager instance = FloatingPanelManager.Instance;
            // Returns false when there is no panel manager, for example before one has been
            // created.
            return instance != null && instance.HasPanel("GuildWindow");
        }
    }
    public override bool CanUse { get { return true; } }
    #endregion
    #region Methods
    public override bool Equals(object obj)
    {
        return obj is ToggleGuildWindowAction;
    }

    public override void Execute()
    {
        if (CanUse)
        {
            ApplicationController.Instance.PlayOnButtonClick();
            ApplicationController.Instance.ClientModule.SendScriptCommand("guild");
        }
    }
    #endregion
}

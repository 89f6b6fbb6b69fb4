/*
 * Toggles the friend window by playing a click sound and sending the friend script command. The
 * action reports active while the floating panel manager holds a FriendWindow panel.
 */
using Drasavel;


public class ToggleFriendWindowAction : PlayerAction
{
    #region Properties
    public override bool IsValid { get { return true; } }
    public override string DisplayName { get { return "Toggle Friend Window"; } set { } }
    public override string TooltipString { get { return "[0099FF]Friend Window " + CheckShortcut() + "[-]"; } }
    public override string IconSprite { get { return ""; } set { } }
    public override string InputId { get { return "ToggleFriendWindowAction"; } }
    public override bool IsActive
    {
        get
        {
            FloatingPanelManager instance = FloatingPanelManager.Instance;
            // Returns false when no panel manager instance exists.
            return instance != null && instance.HasPanel("FriendWindow");
        }
    }
    public override bool CanUse { get { return true; } }

    public string tooltip = "[0099FF]Friend Window  ";
    #endregion
    #region Methods
    public override bool Equals(object obj)
    {
        return obj is ToggleFriendWindowAction;
    }

    public override void Execute()
    {
        // CanUse always returns true, so the command is always sent.
        if (CanUse)
        {
            ApplicationController.Instance.PlayOnButtonClick();
            ApplicationController.Instance.ClientModule.SendScriptCommand("friend");
        }
    }
    #endregion
}

/*
 * Toggles the map window by playing a click sound and sending the map script command. The action
 * reports active while a panel named MapWindow is held by the floating panel manager.
 */
using Drasavel;


public class ToggleMapWindowAction : PlayerAction
{
    #region Properties
    public override bool IsValid { get { return true; } }
    public override string DisplayName { get { return "Toggle Map Window"; } set { } }
    public override string TooltipString { get { return "[0099FF]Map Window" + CheckShortcut() + "[-]"; } }
    public override string IconSprite { get { return ""; } set { } }
    public override string InputId { get { return "ToggleMapWindowAction"; } }
    public override bool IsActive
    {
        get
        {
            FloatingPanelManager instance = FloatingPanelManager.Instance;
            // Returns false when no panel manager instance exists.
            return instance != null && instance.HasPanel("MapWindow");
        }
    }
    public override bool CanUse { get { return true; } }
    #endregion
    #region Methods
    public override bool Equals(object obj)
    {
        return obj is ToggleMapWindowAction;
    }

    public override void Execute()
    {
        if (CanUse)
        {
            ApplicationController.Instance.PlayOnButtonClick();
            ApplicationController.Instance.ClientModule.SendScriptCommand("map");
        }
    }
    #endregion
}

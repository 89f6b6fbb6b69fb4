/*
 * Toggles the character window by playing a click sound and sending the ToggleCharacterWindow
 * script command. Unlike the other window toggles, it needs a local player, both to be usable and
 * to report itself as active.
 */
using Drasavel;


public class ToggleCharacterWindowAction : PlayerAction
{
    #region Properties
    public override bool IsValid { get { return true; } }
    public override string DisplayName { get { return "Toggle Character Window"; } set { } }
    public override string TooltipString { get { return "[0099FF]Character Window" + CheckShortcut() + "[-]"; } }
    public override string InputId { get { return "ToggleCharacterWindowAction"; } }
    public override string IconSprite { get { return ""; } set { } }
    public override bool IsActive
    {
        get
        {
            FloatingPanelManager instance = FloatingPanelManager.Instance;
            LocalPlayer player = ApplicationController.Instance == null ? null : ApplicationController.Instance.Player;
            // The panel name is built from the player's object id; for example, id 42 looks for a
            // panel named Character42. With no panel manager or no player, the action reports
            // inactive.
            return instance != null && player != null && instance.HasPanel("Character" + player.ObjectId);
        }
    }
    /// <summary>
    /// The controller and the player are tested for truth directly, and if either one is missing
    /// the action is unusable.
    /// </summary>
    public override bool CanUse { get { return ApplicationController.Instance && ApplicationController.Instance.Player; } }
    #endregion
    #region Methods
    public override bool Equals(object obj)
    {
        return obj is ToggleCharacterWindowAction;
    }

    public override void Execute()
    {
        if (CanUse)
        {
            ApplicationController.Instance.PlayOnButtonClick();
            ApplicationController.Instance.ClientModule.SendScriptCommand("ToggleCharacterWindow");
        }
    }
    #endregion
}

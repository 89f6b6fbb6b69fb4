/*
 * Toggles the seasons window by playing a click sound and sending the challenge script command.
 * IsActive is fixed at false, so the action never shows as active, whether or not the window is
 * open.
 */
using Drasavel;


public class ToggleChallengeWindowAction : PlayerAction
{
    #region Properties
    public override bool IsValid { get { return true; } }
    public override string DisplayName { get { return "Toggle Seasons Window"; } set { } }
    public override string TooltipString { get { return "[0099FF]Seasons Window" + CheckShortcut() + "[-]";
        } }
    public override string IconSprite { get { return ""; } set { } }
    public override string InputId { get { return "ToggleChallengeWindowAction"; } }
    public override bool IsActive { get { return false; } }
    public override bool CanUse { get { return true; } }
    #endregion
    #region Methods
    public override bool Equals(object obj)
    {
        return obj is ToggleChallengeWindowAction;
    }

    public override void Execute()
    {
        // CanUse always returns true, so this check never blocks the command.
        if (CanUse)
        {
            ApplicationController.Instance.PlayOnButtonClick();
            ApplicationController.Instance.ClientModule.SendScriptCommand("challenge");
        }
    }
    #endregion
}

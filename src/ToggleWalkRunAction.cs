/*
 * Each run flips the local player's IsWalking flag, switching between walking and running. The
 * action is usable only while a player exists.
 */
using Drasavel;

public class ToggleWalkRunAction : PlayerAction
{
    #region Properties
    public override bool IsValid { get { return true; } }
    public override string DisplayName { get { return "Toggle Walk/Run"; } set { } }
    public override string TooltipString { get { return "[0099FF]Toggle Walk/Run" + CheckShortcut() + "[-]"; } }
    public override string IconSprite { get { return ""; } set { } }
    public override string InputId { get { return "ToggleWalkRunAction"; } }
    public override bool CanUse { get { return ApplicationController.Instance != null && ApplicationController.Instance.Player != null; } }
    #endregion
    #region Methods
    public override bool Equals(object obj)
    {
        return obj is ToggleWalkRunAction;
    }

    public override void Execute()
    {
        if (CanUse)
        {
            // Because of the CanUse check, a press before the player exists does nothing.
            ApplicationController.Instance.Player.IsWalking = !ApplicationController.Instance.Player.IsWalking;
        }
    }
    #endregion
}

/*
 * Targets the player for the current action through InputController.TargetSelf. Unlike the other
 * targeting actions, it needs no pending request, only that both controllers exist.
 */
using Drasavel;

public class TargetSelfAction : PlayerAction
{
    #region Properties
    public override bool IsValid { get { return true; } }
    public override string DisplayName { get { return "Target Self"; } set { } }
    public override string TooltipString { get { return "[33CC33]Target Self" + CheckShortcut() + "[-]\nTargets self for the current action."; } }
    public override string IconSprite { get { return "target_self"; } set { } }
    public override string InputId { get { return "TargetSelfAction"; } }
    public override bool CanUse { get { return ApplicationController.Instance && InputController.Instance; } }
    #endregion
    #region Methods
    public override bool Equals(object obj)
    {
        return obj is TargetSelfAction;
    }

    public override void Execute()
    {
      // This check stops the call from running before the controllers exist.
      if(CanUse)
      {
          InputController.Instance.TargetSelf();
      }
    }
    #endregion
}

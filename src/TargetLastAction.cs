/*
 * Answers a pending server or attack target request with the last targeted object, using the input
 * controller's TargetLast. It is offered only while a last target exists and such a request is
 * open.
 */
using Drasavel;

public class TargetLastAction : PlayerAction
{
    #region Properties
    public override bool IsValid { get { return true; } }
    public override string DisplayName { get { return "Target Last"; } set { } }
    public override string TooltipString { get { return "[0099FF]Target Last" + CheckShortcut() + "[-]\nTargets the last targetted object for the current action."; } }
    public override string IconSprite { get { return "blank"; } set { } }
    public override string InputId { get { return "TargetLastAction"; } }
    /// <summary>
    /// Needs a non-null LastTarget plus one of four request types: any object, dynamic object,
    /// location or attack.
    /// </summary>
    public override bool CanUse { get { return  ApplicationController.Instance && InputController.Instance && InputController.Instance.LastTarget != null && (InputController.Instance.CurTargetRequestType == InputController.TargetRequestType.ServerAnyObj || InputController.Instance.CurTargetRequestType == InputController.TargetRequestType.ServerDynObj || InputController.Instance.CurTargetRequestType == InputController.TargetRequestType.ServerLoc || InputController.Instance.CurTargetRequestType == InputController.TargetRequestType.Attack); } }
    #endregion
    #region Methods
    public override bool Equals(object obj)
    {
        return obj is TargetLastAction;
    }

    public override void Execute()
    {
      // Checked again so the hotkey does nothing when no request is waiting.
      if(CanUse)
      {
          InputController.Instance.TargetLast();
      }
    }
    #endregion
}

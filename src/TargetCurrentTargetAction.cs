/*
 * Answers a pending target request with the current combat target by calling the input
 * controller's TargetCurrentTarget. It is offered only while a target exists and a server or
 * attack request is open, and Execute checks both conditions again.
 */
using Drasavel;

public class TargetCurrentTargetAction : PlayerAction
{
    #region Properties
    public override bool IsValid { get { return true; } }
    public override string DisplayName { get { return "Target Combat Target"; } set { } }
    public override string TooltipString { get { return "[FF6666]Target Current Target" + CheckShortcut() + "[-]\nTargets the current combat target for the current action. This mostly only matters when autotarget is off, however there are some abilities that still give a target request cursor even when you have an ability/combat target"; } }
    public override string IconSprite { get { return "combat_target"; } set { } }
    public override string InputId { get { return "TargetCurrentTargetAction"; } }
    /// <summary>
    /// Uses the same four request types as the other targeting actions. A null current target makes
    /// the action unusable even while a request is open.
    /// </summary>
    public override bool CanUse { get { return  ApplicationController.Instance && InputController.Instance && InputController.Instance.CurrentTarget != null && (InputController.Instance.CurTargetRequestType == InputController.TargetRequestType.ServerAnyObj || InputController.Instance.CurTargetRequestType == InputController.TargetRequestType.ServerDynObj || InputController.Instance.CurTargetRequestType == InputController.TargetRequestType.ServerLoc ||InputController.Instance.CurTargetRequestType == InputController.TargetRequestType.Attack); } }
    #endregion
    #region Methods
    public override bool Equals(object obj)
    {
        return obj is TargetCurrentTargetAction;
    }

    public override void Execute()
    {
        // This second check turns a keypress with no open request, or with no target, into a
        // no-op.
        if (CanUse)
        {
            InputController.Instance.TargetCurrentTarget();
        }
    }
    #endregion
}

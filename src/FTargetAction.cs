/*
 * Targets a nearby mobile by its slot number. It works only while the input controller has nearby
 * mobs and a server or attack target request is waiting.
 */
using Drasavel;

public class FTargetAction : PlayerAction
{
    #region Properties
    public override bool IsValid { get { return true; } }
    public override string DisplayName { get { return "Target Mob"; } set { } }
    public override string TooltipString { get { return "[0099FF]Target Last" + CheckShortcut() + "[-]\nTarget hotkey for a nearby mobile."; } }
    public override string IconSprite { get { return "blank"; } set { } }
    /// <summary>
    /// Needs both controllers, nearby mobs, and a pending request of one of four types: any object,
    /// dynamic object, location or attack.
    /// </summary>
    public override bool CanUse { get { return ApplicationController.Instance && InputController.Instance && InputController.Instance.HasNearbyMobs() && (InputController.Instance.CurTargetRequestType == InputController.TargetRequestType.ServerAnyObj || InputController.Instance.CurTargetRequestType == InputController.TargetRequestType.ServerDynObj || InputController.Instance.CurTargetRequestType == InputController.TargetRequestType.ServerLoc || InputController.Instance.CurTargetRequestType == InputController.TargetRequestType.Attack); } }
    /// <summary>
    /// The number is stored and passed unchanged to TargetNearby on every execute.
    /// </summary>
    public FTargetAction(int number)
    {
        targetNumber = number;
    }
    int targetNumber;
    #endregion
    #region Methods
    public override bool Equals(object obj)
    {
        return obj is FTargetAction;
    }

    public override void Execute()
    {
        // CanUse is checked again here, so a press with no pending request does nothing.
        if (CanUse)
        {
            InputController.Instance.TargetNearby(targetNumber);
        }
    }
    #endregion
}

/*
 * Always usable, and on execute it clears the current target by passing null to the input
 * controller. Equality checks only the type, so any two instances of this action compare equal.
 */
using Drasavel;

public class ClearTargetAction : PlayerAction
{
    #region Properties
    public override bool IsValid { get { return true; } }
    public override string DisplayName { get { return "Clear Target"; } set { } }
    public override string TooltipString { get { return "[0099FF]Clear Target" + CheckShortcut() +  "[-]"; } }
    public override string IconSprite { get { return ""; } set { } }
    public override bool CanUse { get { return true; } }
    #endregion
    #region Methods
    public override bool Equals(object obj)
    {
        return obj is ClearTargetAction;
    }

    public override void Execute()
    {
        InputController.Instance.SetCurrentTarget(null);
    }
    #endregion
}

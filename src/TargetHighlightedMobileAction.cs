/*
 * While its key is held, this action makes the mobile under the mouse the current target, so
 * moving the cursor across mobiles retargets them one after another.
 */
using Drasavel;

public class TargetHighlightedMobileAction : PlayerAction
{
    #region Properties
    public override bool IsValid { get { return true; } }
    public override string DisplayName { get { return "Target Highlighted Player/NPC"; } set { } }
    public override string TooltipString { get { return "[0099FF]Target Highlighted Player/NPC" + CheckShortcut() + "[-]\nThis sets the player/NPC highlighted by your mouse as your combat/spell/ability target."; } }
    public override string IconSprite { get { return ""; } set { } }
    public override bool CanUse { get { return true; } }
    #endregion
    #region Methods
    public override bool Equals(object obj)
    {
        return obj is TargetHighlightedMobileAction;
    }

    public override void HoldKey()
    {
        ClientObject hoveredObject = InputController.Instance.MouseOverObject;
        // Retargets only when the hovered object is a living, non-permanent mobile that is not
        // already the target, so repeated HoldKey calls on the same mobile don't set it again.
        if (hoveredObject != null && hoveredObject != InputController.Instance.CurrentTarget && !hoveredObject.IsPermanent && hoveredObject.DynamicInst is MobileInstance && !((MobileInstance)hoveredObject.DynamicInst).IsDead)
        {
            InputController.Instance.SetCurrentTarget(hoveredObject.DynamicInst);
        }
    }
    #endregion
}

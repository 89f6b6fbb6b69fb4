/*
 * Cycles the current target through nearby mobiles, nearest to the local player first. A static
 * delay and a timestamp kept on each instance decide whether a press steps to the next mobile in
 * that order or starts again at the nearest one.
 */
using System.Collections.Generic;
using System.Linq;
using Drasavel;
using UnityEngine;

public class CycleTargetAction : PlayerAction
{
    #region Variables
    /// <summary>
    /// Seconds after lastTabTime during which another press moves past the current target instead
    /// of restarting at the nearest mobile.
    /// </summary>
    public static float c_tabResetDelay = 2f;

    private float lastTabTime;
    #endregion
    #region Properties
    public override bool IsValid { get { return true; } }
    public override string DisplayName { get { return "Cycle Target"; } set { } }
    public override string TooltipString { get { return "[0099FF]Cycle Target" + CheckShortcut() +  "[-]\nCycles through nearby mobile targets."; } }
    public override string IconSprite { get { return ""; } set { } }
    public override string InputId { get { return "CycleTargetAction"; } }
    public override bool CanUse { get { return ApplicationController.Instance != null && ApplicationController.Instance.Player != null; } }
    #endregion
    #region Methods
    public override bool Equals(object obj)
    {
        return obj is CycleTargetAction;
    }

    public override void Execute()
    {
        LocalPlayer localPlayer = ApplicationController.Instance == null ? null : ApplicationController.Instance.Player;
        // Deferred query that leaves out the local player and any equipped, dead,
        // interaction-disabled or off-screen mobile, sorted nearest first; each Any, First or
        // foreach below runs the filter and sort again.
        IEnumerable<MobileInstance> nearby = ClientObjectManager.Instance.AllMobiles.Where(item => item != localPlayer && !item.IsEquipped && !item.IsDead && !item.InteractionDisabled && !item.IsOffScreen()).OrderBy(item => Vector3.Distance(item.transform.position, localPlayer.transform.position));

        DynamicObject curTarget = ApplicationController.Instance.InputController.CurrentTarget;
        // When there is no target, or the target is not a mobile, the nearest candidate is picked
        // if any candidate exists.
        if (curTarget == null || curTarget as MobileInstance == null)
        {
            if (nearby.Any())
            {
                ApplicationController.Instance.InputController.SetCurrentTarget(nearby.First());
            }
        }
        else
        {
            // Example: candidates A, B and C by distance, target B, pressed inside the window: the
            // loop finds B, sets C and returns. With target C the loop runs off the end, and the
            // press falls through to A, which wraps the cycle.
            if (lastTabTime + c_tabResetDelay > Time.time)
            {
                bool foundCurTarget = false;
                foreach (MobileInstance item in nearby)
                {
                    if (!foundCurTarget && item == curTarget)
                    {
                        foundCurTarget = true;
                    }
                    else if (foundCurTarget)
                    {
                        ApplicationController.Instance.InputController.SetCurrentTarget(item);
                        return;
                    }
                }
            }

            // Reached outside the window, or when the target is last or not in the list; the
            // nearest candidate is chosen unless it is already the target.
            MobileInstance firstTarget = nearby.FirstOrDefault();
            if (firstTarget != null && firstTarget != curTarget)
            {
                ApplicationController.Instance.InputController.SetCurrentTarget(firstTarget);
            }
        }
        lastTabTime = Time.time;
    }
    #endregion
}

/*
 * Moves the player's combat stance through Passive, Aggressive, Defensive and back again, by
 * asking the game UI for the next stance's element and activating it.
 */
using Drasavel;

public class ToggleCombatStanceAction : PlayerAction
{
    #region Properties
    public override bool IsValid { get { return true; } }
    public override string DisplayName { get { return "Cycle Combat Stance"; } set { } }
    public override string TooltipString { get { return "[0099FF]Toggle Combat Stance" + CheckShortcut() + "[-]\nThis cycles your character through the different combat stances. (Passive, Aggressive, Defensive"; } }
    public override string IconSprite { get { return "attack_target"; } set { } }
    public override bool CanUse { get { return ApplicationController.Instance != null && ApplicationController.Instance.Player != null; } }
    #endregion
    #region Methods
    public override bool Equals(object obj)
    {
        return obj is ToggleCombatStanceAction;
    }

    /// <summary>
    /// Expects ApplicationController and its Player to be set; this method does not consult CanUse.
    /// </summary>
    public override void Execute()
    {
        string curStance = ApplicationController.Instance.Player.GetCombatStance();
        // Any stance name other than the three cases below, including null, moves to Passive.
        string nextStance = "Passive";
        // Example: Aggressive goes to Defensive, Defensive goes to Passive, and Passive goes to
        // Aggressive.
        switch(curStance)
        {
            case "Aggressive":
            nextStance = "Defensive";
            break;
            case "Passive":
            nextStance = "Aggressive";
            break;
            case "Defensive":
            nextStance = "Passive";
            break;
        }

        ApplicationController.Instance.GameUI.GetStanceElement(nextStance).ActivateStance();
    }
    #endregion
}

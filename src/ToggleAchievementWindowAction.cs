/*
 * Toggles the achievement window by playing a click sound and then sending the achievement script
 * command to the client module.
 */
using Drasavel;


public class ToggleAchievementWindowAction : PlayerAction
{
    #region Properties
    public override bool IsValid { get { return true; } }
    public override string DisplayName { get { return "Toggle Achievement Window"; } set { } }
    public override string TooltipString { get { return "[0099FF]Achievement Window" + CheckShortcut() + "[-]"; } }
    public override string IconSprite { get { return ""; } set { } }
    public override string InputId { get { return "ToggleAchievementWindowAction"; } }
    /// <summary>
    /// The action reports active only while the floating panel manager holds a panel named
    /// PlayerAchievementWindow; it reports false when there is no manager.
    /// </summary>
    public override bool IsActive
    {
        get
        {
            FloatingPanelManager instance = FloatingPanelManager.Instance;
            return instance != null && instance.HasPanel("PlayerAchievementWindow");
        }
    }
    public override bool CanUse { get { return true; } }
    #endregion
    #region Methods
    public override bool Equals(object obj)
    {
        return obj is ToggleAchievementWindowAction;
    }

    public override void Execute()
    {
        if (CanUse)
        {
            ApplicationController.Instance.PlayOnButtonClick();
            ApplicationController.Instance.ClientModule.SendScriptCommand("achievement");
        }
    }
    #endregion
}

/*
 * Toggles the skill window by playing a click sound and sending the toggleskillwindow script
 * command. The action reports active while the floating panel manager holds a panel named
 * SkillWindow.
 */
using Drasavel;


public class ToggleSkillWindowAction : PlayerAction
{
    #region Properties
    public override bool IsValid { get { return true; } }
    public override string DisplayName { get { return "Toggle Skill Window"; } set { } }
    public override string TooltipString { get { return "[0099FF]Skill Window" + CheckShortcut() + "[-]"; } }
    public override string IconSprite { get { return ""; } set { } }
    public override string InputId { get { return "ToggleSkillWindowAction"; } }
    public override bool IsActive
    {
        get
        {
            FloatingPanelManager instance = FloatingPanelManager.Instance;
            // Returns false when no panel manager instance exists.
            return instance != null && instance.HasPanel("SkillWindow");
        }
    }
    public override bool CanUse { get { return true; } }
    #endregion
    #region Methods
    public override bool Equals(object obj)
    {
        return obj is ToggleSkillWindowAction;
    }

    public override void Execute()
    {
        if (CanUse)
        {
            ApplicationController.Instance.PlayOnButtonClick();
            ApplicationController.Instance.ClientModule.SendScriptCommand("toggleskillwindow");
        }
    }
    #endregion
}

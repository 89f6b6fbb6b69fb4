/*
 * Toggles the profession window by playing a click sound and sending the profession script
 * command. The action reports active while the floating panel manager holds a
 * ProfessionGuideWindow panel.
 */
using Drasavel;


public class ToggleProfessionWindowAction : PlayerAction
{
    #region Properties
    public override bool IsValid { get { return true; } }
    public override string DisplayName { get { return "Toggle Profession Window"; } set { } }
    public override string TooltipString { get { return "[0099FF]Profession Window" + CheckShortcut() + "[-]"; } }
    public override string IconSprite { get { return ""; } set { } }
    public override string InputId { get { return "ToggleProfessionWindowAction"; } }
    public override bool IsActive
    {
        get
        {
            FloatingPanelManager instance = FloatingPanelManager.Instance;
            // The panel name checked here, ProfessionGuideWindow, differs from the command sent,
            // which is profession.
            return instance != null && instance.HasPanel("ProfessionGuideWindow");
        }
    }
    public override bool CanUse { get { return true; } }
    #endregion
    #region Methods
    public override bool Equals(object obj)
    {
        return obj is ToggleProfessionWindowAction;
    }

    public override void Execute()
    {
      if(CanUse)
      {
          ApplicationController.Instance.PlayOnButtonClick();
          ApplicationController.Instance.ClientModule.SendScriptCommand("profession");
      }
    }
    #endregion
}

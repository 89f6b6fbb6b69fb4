/*
 * Toggles the ability window by playing a click sound and sending the toggleabilitywindow script
 * command; this class never opens or closes a panel itself.
 */
using Drasavel;


public class ToggleAbilityWindowAction : PlayerAction
{
    #region Properties
    public override bool IsValid { get { return true; } }
    public override string DisplayName { get { return "Toggle Ability Window"; } set { } }
    public override string TooltipString { get { return "[0099FF]Ability Window" + CheckShortcut() + "[-]"; } }
    public override string IconSprite { get { return ""; } set { } }
    public override string InputId { get { return "ToggleAbilityWindowAction"; } }
    /// <summary>
    /// The action reports active while the floating panel manager holds a panel named PrestigeBook,
    /// and reports inactive when no panel manager instance exists.
    /// </summary>
    public override bool IsActive
    {
        get
        {
            FloatingPanelManager instance = FloatingPanelManager.Instance;
            return instance != null && instance.HasPanel("PrestigeBook");
        }
    }
    public override bool CanUse { get { return true; } }
    #endregion
    #region Methods
    public override bool Equals(object obj)
    {
        return obj is ToggleAbilityWindowAction;
    }

    public override void Execute()
    {
      if(CanUse)
      {
          ApplicationController.Instance.PlayOnButtonClick();
          ApplicationController.Instance.ClientModule.SendScriptCommand("toggleabilitywindow");
      }
    }
    #endregion
}

/*
 * Opens the in-game store by playing a click sound and sending the OpenStore script command. Its
 * active state comes from the store panel's game object, not from the floating panel manager that
 * the other window toggles use.
 */
using Drasavel;


public class ToggleShopWindowAction : PlayerAction
{
    #region Properties
    public override bool IsValid { get { return true; } }
    public override string DisplayName { get { return "Toggle Shop Window"; } set { } }
    public override string TooltipString { get { return "[0099FF]Shop Window" + CheckShortcut() + "[-]"; } }
    public override string IconSprite { get { return ""; } set { } }
    public override string InputId { get { return "ToggleShopWindowAction"; } }
    public override bool IsActive
    {
        get
        {
            // activeSelf reads the object's own active flag, so it stays true even while a parent
            // object is inactive.
            if (ApplicationController.Instance.GameUI.InGameStorePanel.gameObject.activeSelf)
                return true;
            return false;
        }
    }
    public override bool CanUse { get { return true; } }
    #endregion
    #region Methods
    public override bool Equals(object obj)
    {
        return obj is ToggleShopWindowAction;
    }

    public override void Execute()
    {
        if (CanUse)
        {
            ApplicationController.Instance.PlayOnButtonClick();
            ApplicationController.Instance.ClientModule.SendScriptCommand("OpenStore");
        }
    }
    #endregion
}

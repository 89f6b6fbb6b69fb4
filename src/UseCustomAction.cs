/*
 * Triggers a numbered custom action by sending a customAction script command built from its id.
 * The display name can be set; until it is, the id stands in for the name in both the display name
 * and the tooltip.
 */
using System;
using Drasavel;


public class UseCustomAction : PlayerAction
{
    #region Properties
    public override bool IsValid { get { return true; } }
    public override string DisplayName { get { 
            if (actionName == "")
                return "Use Custom Action " + CustomActionId; 
                else
                    return "Use Custom Action " + actionName;
        } set { actionName = value;
        } }
    public override string TooltipString { get {
            if (actionName == "")
                return "[0099FF]Use Custom Action " + CustomActionId + "[-]";
            else
                return "[0099FF]Use Custom Action " + actionName + "[-]";
        } }
    public override string IconSprite { get { return ""; } set { } }

    
    /// <summary>
    /// Changed only through the DisplayName setter.
    /// </summary>
    string actionName = "";

    

    /// <summary>
    /// The id decides which command is sent; for example, 5 sends customAction5.
    /// </summary>
    public UseCustomAction(int _customActionId)
    {
        CustomActionId = _customActionId;
    }
    public override bool IsActive
    {
        get
        {
            return false;
        }
    }
    public int CustomActionId = 0;
    public override bool CanUse { get { return true; } }
    #endregion
    #region Methods
    public override bool Equals(object obj)
    {
        // Unlike the other actions here, equality also compares ids, so custom actions 3 and 5 are
        // not equal.
        return obj is UseCustomAction other && other.CustomActionId == CustomActionId;
    }

    public override void Execute()
    {
        if (CanUse)
        {
            // The id is appended to the command text, and 0 is passed as the second argument.
            ApplicationController.Instance.ClientModule.SendScriptCommand("customAction" + CustomActionId, 0uL);
        }
    }
    #endregion
}

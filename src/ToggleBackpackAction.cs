/*
 * Opens or closes the player's equipped backpack. Closing is done on the client by marking the
 * container closed, while opening sends a use script command that carries the backpack's object
 * id. IsActive, CanUse and Execute each look up the item equipped in the Backpack slot.
 */
using Drasavel;
using UnityEngine;

public class ToggleBackpackAction : PlayerAction
{
    #region Properties
    public override bool IsValid { get { return true; } }
    public override string DisplayName { get { return "Open Backpack"; } set { } }
    public override string TooltipString { get { return "[0099FF]Backpack" + CheckShortcut() + "[-]"; } }
    public override string InputId { get { return "ToggleBackpackAction"; } }
    public override string IconSprite { get { return ""; } set { } }

    /// <summary>
    /// Reads the open state of the ContainerObject on the equipped backpack, and returns false when
    /// there is no player or no backpack.
    /// </summary>
    public override bool IsActive
    {
        get
        {
            if (ApplicationController.Instance.Player != null)
            {
                EquipmentObject backpack = ApplicationController.Instance.Player.GetEquippedObject("Backpack");
                if (backpack != null)
                {
                    return backpack.GetComponent<ContainerObject>().IsOpen;
                }
            }
            return false;
        }
    }
    /// <summary>
    /// The action stays unusable until an item is equipped in the Backpack slot.
    /// </summary>
    public override bool CanUse { get { return ApplicationController.Instance && ApplicationController.Instance.Player && ApplicationController.Instance.Player.GetEquippedObject("Backpack") != null; } }
    #endregion
    #region Methods
    public override bool Equals(object obj)
    {
        return obj is ToggleBackpackAction;
    }

    public override void Execute()
    {
        if (CanUse)
        {
            EquipmentObject equippedBackpack = ApplicationController.Instance.Player.GetEquippedObject("Backpack");
            ContainerObject backpack = equippedBackpack.GetComponent<ContainerObject>();
            ApplicationController.Instance.PlayOnButtonClick();
            // Example: if the backpack has object id 42 and is closed, the action sends "use 42";
            // if the backpack is already open, it is closed directly and no command is sent.
            if (backpack.IsOpen)
            {
                backpack.SetOpen(false);
            }
            else
            {
                ApplicationController.Instance.ClientModule.SendScriptCommand("use " + equippedBackpack.ObjectId);
            }
        }
    }
    #endregion
}

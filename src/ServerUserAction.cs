/*
 * Represents actions registered by server scripts as client player actions that hold display data,
 * a server command, stat requirements and a cooldown. Create picks a subclass from the action type
 * string. The base class sends its command through the client module when CanUse holds, and it
 * builds its tooltip from the requirement list. The object, equipment-slot and resource subclasses
 * each find a live object in their own way: by numeric id, by slot, or by name in the backpack.
 * They use that object for availability, tooltips or icons. Equality and hashing depend only on
 * ServerId and ActionType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Doesn't actually perform an action but instead encapsulates data
/// from a script-registered action. Execute() sends the action's server command
/// to the scripting service.
/// </summary>
public class ServerUserAction : PlayerAction
{
    /// <summary>
    /// A single stat threshold. It is met when the local player's named stat is at least the
    /// minimum, and never met while there is no player.
    /// </summary>
    public class ActionRequirement
    {
        public string StatName;
        public double StatMinValue;
        public bool FulfillsRequirement()
        {
            LocalPlayer player = GameObjectSingleton<ApplicationController>.Instance.Player;
            if (player == null)
            {
                return false;
            }
            return player.GetStatByName(StatName) >= StatMinValue;
        }
    }

    public static ServerUserAction Create(string _actionType)
    {
        // "Object" and "Equipment" share one subclass, and any other type, including an empty
        // string, yields a plain ServerUserAction.
        switch (_actionType)
        {
            case "Object":
            case "Equipment":
            {
                return new ServerObjectAction();
            }

            case "Resource":
            {
                return new ServerResourceAction();
            }
            
            case "EquipSlot":
            {
                return new ServerEquipSlotAction();
            }
            
            default:
            {
                return new ServerUserAction();
            }
        }
    }

    public string ServerId
    {
        get { return serverId; }
        set { serverId = value; }
    }

    public string ActionType
    {
        get
        {
            return actionType;
        }
        set
        {
            actionType = value;
        }
    }

    public void ClearRequirements()
    {
        requirements.Clear();
    }

    public void AddRequirement(string _statName, double _statMinValue)
    {
        requirements.Add(new ActionRequirement { StatName = _statName, StatMinValue = _statMinValue });
    }

    protected string actionType = "";
    protected string displayName;
    protected string baseTooltip;
    protected string iconName;
    protected string iconText;
    protected uint iconObject;
    protected Color iconObjectColor = Color.white;
    protected int iconObjectHue;
    protected uint iconCount;
    protected string serverId;
    protected bool serverEnabled;
    protected bool locked;
    protected bool activated;

    protected ulong targetObject;
    protected string serverCommand;

    /// <summary>
    /// Checked by CanUse and listed at the top of the tooltip.
    /// </summary>
    private List<ActionRequirement> requirements = new List<ActionRequirement>();

    /// <summary>
    /// CooldownRemainingMS During sync from the client, this should be the remaining duration in milliseconds
    /// </summary>
    public float cooldownRemainingMS = 0f;
    /// <summary>
    /// CooldownDurationMS The total cooldown duration of this action in milliseconds
    /// </summary>
    public int cooldownTotalMS = 0;

    /// <summary>
    /// CooldownLastTimeMS The last @Time.time * 1000 value
    /// </summary>
    public float cooldownLastTimeMS = 0f;


    #region PlayerAction Interface
    /* --------------------------------------- *
     * PlayerAction Interface
     * --------------------------------------- */
    public override bool IsValid
    {
        get
        {
            return true;
        }
    }

    public override string DisplayName
    {
        get
        {
            return displayName;
        }
        set
        {
            displayName = value;
        }
    }

    public string BaseTooltip
    {
        set
        {
            baseTooltip = value;
        }
    }

    public bool ServerEnabled
    {
        set { serverEnabled = value; }
    }

    public bool Locked
    {
        get { return locked; }
        set { locked = value; }
    }

    public bool Activated
    {
        get { return activated; }
        set { activated = value; }
    }

    public string ServerCommand
    {
        get { return serverCommand; }
        set { serverCommand = value; }
    }

    public ulong TargetObject
    {
        set { targetObject = value; }
    }

    public override string TooltipString
    {
        get
        {
            // Each requirement becomes its own line, for example "Required Strength: 10". Unmet
            // ones are wrapped in red color markup.
            string reqString = "";
            foreach (ActionRequirement actionRequirement in requirements)
            {
                string reqLine = string.Format("Required {0}: {1}", actionRequirement.StatName, actionRequirement.StatMinValue);
                string coloredLine = actionRequirement.FulfillsRequirement() ? reqLine : "[FF0000]" + reqLine + "[-]";
                reqString += coloredLine + "\n";
            }

            string tooltip = reqString + baseTooltip;

            if (!IsValid)
            {
                return "";
            }

            // The display name is shown in blue above the requirement lines and the base tooltip.
            return string.Format("[0099FF]{0}[-]\n{1}", DisplayName, tooltip);
        }
    }

    public override string IconSprite
    {
        get
        {
            // These placeholder values take effect only where a subclass overrides IsValid, since
            // this class always returns true.
            if (!IsValid)
            {
                return "blank";
            }

            return iconName;
        }
        set
        {
            iconName = value;
        }
    }

    public override string IconText
    {
        get
        {
            if (!IsValid)
            {
                return "";
            }

            return iconText;
        }
        set
        {
            iconText = value;
        }
    }


    public override uint IconObject
    {
        get
        {
            if (!IsValid)
            {
                return 0;
            }

            return iconObject;
        }
        set
        {
            iconObject = value;
        }
    }

    public override Color IconObjectColor
    {
        get
        {
            if (!IsValid)
            {
                return Color.white;
            }

            return iconObjectColor;
        }
        set
        {
            iconObjectColor = value;
        }
    }

    public override int IconObjectHue
    {
        get
        {
            if (!IsValid)
            {
                return 0;
            }

            return iconObjectHue;
        }
        set
        {
            iconObjectHue = value;
        }
    }

    public override uint IconCount
    {
        get
        {
            if (!IsValid)
            {
                return 0;
            }

            return iconCount;
        }
        set
        {
            iconCount = value;
        }
    }

    public int CooldownRemainingMS
    {
        get
        {
            // Reading the property consumes time: each get subtracts the milliseconds elapsed
            // since the previous read or set and records the new time. For example, with 1000
            // remaining, a last time of 5000 and a current time of 5300, it stores and returns
            // 700.
            if (cooldownRemainingMS <= 0)
            {
                return 0;
            }
            var timeMS = Time.time * 1000;
            // The clamp stops the remainder at zero once the cooldown has run out.
            cooldownRemainingMS = Mathf.Max(0, cooldownRemainingMS - (timeMS - cooldownLastTimeMS));

            cooldownLastTimeMS = timeMS;
            return (int)cooldownRemainingMS;
        }
        set
        {
            // Setting the remaining time also makes it the total and restarts the clock from now.
            // A different total must be assigned through CooldownTotalMS afterward.
            cooldownRemainingMS = value;
            cooldownLastTimeMS = Time.time * 1000;
            cooldownTotalMS = value;
        }
    }

    public int CooldownTotalMS
    {
        get
        {
            return cooldownTotalMS;
        }
        set
        {
            cooldownTotalMS = value;
        }
    }


    public override bool Equals(object obj)
    {
        ServerUserAction other = obj as ServerUserAction;
        if (other == null) return false;
        // Two actions match when both their server id and action type match, whatever their
        // display data or command.
        return other.ServerId == serverId && other.ActionType == actionType;
    }

    public override int GetHashCode()
    {
        // An action with no server id hashes to 0. Otherwise the two string hashes are combined
        // with XOR, matching the fields that Equals compares.
        if (serverId == null)
        {
            return 0;
        }
        return serverId.GetHashCode() ^ actionType.GetHashCode();
    }

    public override void Execute()
    {
        // Nothing is sent when the action is unusable or has no command. The object id set through
        // TargetObject goes with the command.
        if (CanUse && serverCommand != null && serverCommand != "")
        {
            GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand(serverCommand, targetObject);
        }

    }

    public bool IsOnCooldown
    {
        get
        {
            // Goes through the getter, so checking this also advances the stored remainder.
            return CooldownRemainingMS > 0;
        }
    }

    public override bool CanUse
    {
        get
        {
            // Every requirement must be met; a single unmet stat makes the action unusable.
            return IsValid
                && serverEnabled
                && !IsCastingSpell
                && !requirements.Any((item) => { return !item.FulfillsRequirement(); });
        }
    }
    #endregion
}

/// <summary>
/// Action bound to one item whose object id is the ServerId. It is usable only when the item exists
/// and its top-level object is the local player.
/// </summary>
public class ServerObjectAction : ServerUserAction
{
    #region PlayerAction Interface
    /* --------------------------------------- *
    * PlayerAction Interface
    * --------------------------------------- */

    public override bool CanUse
    {
        get
        {
            if (!base.CanUse)
            {
                return false;
            }

            // The base checks run first, so server state and requirements rule the action out
            // before any object lookup.
            DynamicObject targetObj = GetTargetObject();
            if (targetObj == null)
            {
                return false;
            }

            LocalPlayer player = GameObjectSingleton<ApplicationController>.Instance.Player;
            if (ClientObjectManager.Instance.GetTopLevelObject(targetObj) != player)
            {
                return false;
            }

            return true;
        }
    }

    public override string TooltipTitle
    {
        get
        {
            DynamicObject targetObj = GetTargetObject();
            if (targetObj != null)
            {
                return targetObj.DisplayName;
            }
            return null;
        }
    }

    public override string TooltipString
    {
        get
        {
            DynamicObject targetObj = GetTargetObject();
            if (targetObj == null)
            {
                // This always says ([FF0000]Item Missing[-]).
                string noObjString = "";
                if (!CanUse)
                {
                    noObjString = "\n[FF0000]Item Missing[-]";
                }
                return base.TooltipString + noObjString;
            }
            else
            {
                // When the item exists, its own tooltip replaces the action's title and
                // requirement lines.
                return targetObj.GetTooltip();
            }
        }
    }
    #endregion

    private DynamicObject GetTargetObject()
    {
        ulong targetObjId = 0;
        // A ServerId that is not a number gives no item, which makes CanUse false and the tooltip
        // fall back to the base text.
        if (!ulong.TryParse(ServerId, out targetObjId))
        {
            return null;
        }

        return ClientObjectManager.Instance.GetDynamicObjectById(targetObjId);
    }
}

/// <summary>
/// Action for whatever is equipped in a named slot. CanUse is always true, and the icon, color, hue
/// and tooltip come from the equipped object. When the slot is empty they fall back to 0, white, 0
/// and the display name.
/// </summary>
public class ServerEquipSlotAction : ServerUserAction
{
    
    #region PlayerAction Interface
    /* --------------------------------------- *
    * PlayerAction Interface
    * --------------------------------------- */

    public override bool CanUse
    {
        get
        {
            return true;
        }
    }

    public override uint IconObject
    {
        get
        {
            DynamicObject targetObj = GetTargetObject();
            return (targetObj != null) ? (uint)targetObj.ClientObjComp.ClientId : 0;
        }        
    }

    public override Color IconObjectColor
    {
        get
        {
            DynamicObject targetObj = GetTargetObject();
            return (targetObj != null) ? targetObj.Color : Color.white;
        }
    }

    public override int IconObjectHue
    {
        get
        {
            DynamicObject targetObj = GetTargetObject();
            return (targetObj != null) ? targetObj.Hue : 0;
        }
    }

    public override string TooltipString
    {
        get
        {
            DynamicObject targetObj = GetTargetObject();
            if (targetObj == null)
            {
                return displayName;
            }
            else
            {
                return targetObj.GetTooltip();
            }
        }
    }

    public override bool ShowFrame
    {
        get { return false; }
    }

    #endregion

    public DynamicObject GetTargetObject()
    {
        ulong targetObjId = 0;

        // For example, "5678|Head" looks in the Head slot of mobile 5678, while "Head" or "0|Head"
        // looks at the local player.
        string slotName = ServerId;
        string[] parts = ServerId.Split('|');

        // Supports "objectId|SlotName" as well as just "SlotName".
        if (parts.Length == 2)
        {
            targetObjId = ulong.Parse(parts[0]);
            slotName = parts[1];
        }

        MobileInstance targetObj;
        // An id of 0 selects the local player.
        if (targetObjId == 0)
        {
            targetObj = GameObjectSingleton<ApplicationController>.Instance.Player;
        }
        else
        {
            targetObj = ClientObjectManager.Instance.GetMobileObjectById(targetObjId);
        }

        if (targetObj == null)
        {
            return null;
        }

        EquipmentObject targetEquipObj = targetObj.GetEquippedObject(slotName);
        if (targetEquipObj == null)
        {
            return null;
        }

        return targetEquipObj.GetComponent<DynamicObject>();
    }
}

/// <summary>
/// Action bound to an item by name. It searches the player's backpack, and containers nested inside
/// it, for the first item whose display name contains the action's display name.
/// </summary>
public class ServerResourceAction : ServerUserAction
{
    #region PlayerAction Interface
    /* --------------------------------------- *
    * PlayerAction Interface
    * --------------------------------------- */

    public override bool CanUse
    {
        get
        {
            if (!base.CanUse)
            {
                return false;
            }

            DynamicObject targetObj = GetTargetObject();
            if (targetObj == null)
            {
                return false;
            }

            LocalPlayer player = GameObjectSingleton<ApplicationController>.Instance.Player;
            // The player's absence is checked explicitly here before the ownership comparison.
            if (player == null || ClientObjectManager.Instance.GetTopLevelObject(targetObj) != player)
            {
                return false;
            }

            return true;
        }
    }

    public override string TooltipTitle
    {
        get
        {
            DynamicObject targetObj = GetTargetObject();
            if (targetObj != null)
            {
                return targetObj.DisplayName;
            }
            return null;
        }
    }

    public override string TooltipString
    {
        get
        {
            DynamicObject targetObj = GetTargetObject();
            if (targetObj == null)
            {
                // This always says ([FF0000]Item Missing[-]).
                string noObjString = "";
                if (!CanUse)
                {
                    noObjString = "\n[FF0000]Item Missing[-]";
                }
                return base.TooltipString + noObjString;
            }
            else
            {
                return targetObj.GetTooltip();
            }
        }
    }

    #endregion

    private DynamicObject GetTargetObject()
    {
        LocalPlayer player = GameObjectSingleton<ApplicationController>.Instance.Player;
        if (player == null)
        {
            return null;
        }

        EquipmentObject backPack = player.GetEquippedObject("Backpack");
        if (backPack == null)
        {
            return null;
        }

        // Items are checked in the order the container returns them, and each nested container is
        // searched fully before the next sibling, so the first match in that depth-first order
        // wins. For example, an action named Bandage matches an item named "Clean Bandage".
        foreach (DynamicObject bpItem in ClientObjectManager.Instance.GetObjectsInContainer((ulong)backPack.ObjectId))
        {
            if (bpItem.DisplayName.Contains(DisplayName))
            {
                return bpItem;
            }

            if (bpItem.IsContainer())
            {
                DynamicObject containedObj = GetTargetObjectRecursive(bpItem);
                if (containedObj != null && containedObj.DisplayName.Contains(DisplayName))
                {
                    return containedObj;
                }
            }
        }

        return null;
    }

	private DynamicObject GetTargetObjectRecursive(DynamicObject container)
    {
		// Same search one level down, recursing into every container it meets.
		foreach (DynamicObject bpItem in ClientObjectManager.Instance.GetObjectsInContainer((ulong)container.ObjectId))
        {
            if (bpItem.DisplayName.Contains(DisplayName))
            {
                return bpItem;
            }

            if (bpItem.IsContainer())
            {
                DynamicObject containedObj = GetTargetObjectRecursive(bpItem);
                if (containedObj != null && containedObj.DisplayName.Contains(DisplayName))
                {
                    return containedObj;
                }
            }
        }

        return null;
    }
}

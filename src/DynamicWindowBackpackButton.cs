/*
 * Represents one mobile's equipped backpack. The button state string carries the owner's object
 * id, or falls back to the local player when it is not a number. A repeating poll keeps the button
 * drawn as pressed while that backpack container is open. A click drops the carried object into
 * the backpack, or toggles the player's own backpack, or sends a use command for another mob's.
 * Hovering forwards to the backpack's own hover handling or shows a name tooltip.
 */
using UnityEngine;

public class DynamicWindowBackpackButton : DynamicWindowDefaultButton
{
	public UIImageButton ButtonObj;
	
	private ulong targetObjId;
    public bool isPlayerBackpack;
	
	public override void Initialize(float _width, float _height, int _depth, string _buttonText, string _buttonType, string _buttonState, string[] _customSprites, DynamicWindow _parent)
	{
        base.Initialize(_width, _height, _depth, _buttonText, _buttonType, _buttonState, _customSprites, _parent);

        targetObjId = 0;
        // A non-numeric state, such as an empty string or a word, is treated as the player's
        // backpack. When no player exists, the id becomes 0.
        if (!ulong.TryParse(_buttonState, out targetObjId))
        {
            targetObjId = (ulong)(GameObjectSingleton<ApplicationController>.Instance.Player != null ? GameObjectSingleton<ApplicationController>.Instance.Player.ObjectId : 0);
            isPlayerBackpack = true;
        }
        else
        {
            // A numeric id equal to the player's own id is still flagged as the player's backpack,
            // so clicks toggle it locally instead of sending a use command.
            isPlayerBackpack = targetObjId == GameObjectSingleton<ApplicationController>.Instance.Player.ObjectId;
        }
        
        // The first poll runs after 0.3 seconds and then every 0.3 seconds.
        InvokeRepeating("UpdateButton", 0.3f, 0.3f);
    }

    private void UpdateButton()
    {
        if (ButtonObj != null && ButtonObj.gameObject.activeInHierarchy)
        {
            ButtonObj.forcePressed = IsOpen();
        }
    }

    public void OnClick()
    {
        DynamicObject carried = ClientObjectManager.Instance.GetCarriedObject();
        // With an object on the cursor, the click drops it into the target backpack, whoever owns
        // it. Nothing is sent if the mob or its backpack cannot be found.
        if (carried != null)
        {
            MobileInstance targetMob = GetTargetObj();
            ContainerObject target = GetBackpack(targetMob);

            if (target != null)
            {
                GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendRequestDrop(carried.ObjectId, null, target.ObjectId, false);
            }
        }
        else
        {
            if (isPlayerBackpack)
            {
                new ToggleBackpackAction().Execute();
            }
            else
            {
                if (targetObjId != 0)
                {
                    MobileInstance targetMob = GetTargetObj();
                    ContainerObject target = GetBackpack(targetMob);

                    if (target != null)
                    {
                        GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("use " + target.ObjectId, 0);
                    }
                }
            }
        }
    }
    
    public void OnButtonMouseOver()
    {
        MobileInstance targetMob = GetTargetObj();
        ContainerObject backpack = GetBackpack(targetMob);
        if (backpack != null)
        {
            backpack.GetComponent<DynamicObject>().HandleMouseEnter();
        }
        else if (targetMob != null)
        {
            Tooltip.ShowText(NGUIText.StripSymbols(targetMob.DisplayName) + "'s Backpack", "");
        }
    }

    public void OnButtonMouseOut()
    {
        Tooltip.ShowText("", "");
    }


    /// <summary>
    /// The player case re-reads the current player on every call, and other targets are looked up
    /// by id each time, so nothing is cached between calls.
    /// </summary>
    private MobileInstance GetTargetObj()
    {
        if (!isPlayerBackpack)
        {
            return ClientObjectManager.Instance.GetMobileObjectById(targetObjId);
        }
        else
        {
            return GameObjectSingleton<ApplicationController>.Instance.Player;
        }
    }

    private ContainerObject GetBackpack(MobileInstance _mob)
    {
        if (_mob != null)
        {
            EquipmentObject backpack = _mob.GetEquippedObject("Backpack");
            if (backpack != null)
            {
                return backpack.GetComponent<ContainerObject>();
            }
        }

        return null;
    }

    private bool IsOpen()
    {
        MobileInstance targetMob = GetTargetObj();
        ContainerObject target = GetBackpack(targetMob);

        return target != null && target.IsOpen;
    }

}

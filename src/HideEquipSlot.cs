/*
 * Hides the target's named equip slot when this item is equipped and shows it again on unequip; a
 * null or empty slot name does nothing.
 */
using UnityEngine;

public class HideEquipSlot : MonoBehaviour
{
	public string EquipSlot;
	
	public void OnEquip(MobileInstance _target)
    {
        if (EquipSlot != null && EquipSlot != "")
        {
            _target.SetEquipSlotVisible(EquipSlot, false);
        }
	}
	
	public void OnUnequip(MobileInstance _target)
    {
        if (EquipSlot != null && EquipSlot != "")
        {
            _target.SetEquipSlotVisible(EquipSlot, true);
        }
	}
}

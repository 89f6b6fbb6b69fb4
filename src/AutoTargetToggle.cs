/*
 * Button that turns auto-targeting on or off through a ToggleAutoTargetAction and shows one of two
 * objects for the current state, with a tooltip on hover.
 */
using UnityEngine;

public class AutoTargetToggle : MonoBehaviour
{
    public PlayerAction ToggleAutoTarget = new ToggleAutoTargetAction();

    public GameObject OnElement;
    public GameObject OffElement;

    public void Start()
    {
        UpdateButton();
    }

    public bool IsEnabled
    {
        get { return ToggleAutoTargetAction.IsActive; }
    }

    public void OnMouseEnter()
    {
        Tooltip.ShowText(ToggleAutoTarget.TooltipString, "ActionTooltip", null);
    }

    public void OnMouseExit()
    {
        Tooltip.ShowText("", "", null);
    }

    public void OnMouseClick()
    {
        ToggleAutoTarget.Execute();
        // Called after Execute so the objects match the state that the action just set.
        UpdateButton();
    }

    void UpdateButton()
    {
        OnElement.SetActive(IsEnabled);
        OffElement.SetActive(!IsEnabled);
    }
}
